/*
 * Plays a clip on Target forward when a watched variable takes VarValue and backward when it
 * leaves that value.
 */
using UnityEngine;

public class AnimateResponse : MonoBehaviour, ISharedPropertyUser
{
    SharedProperty Prop;

    public string VarName = string.Empty;
    public string VarValue = string.Empty;
    public GameObject Target;
    public AnimationClip Anim;
    public float WindDownSpeed = 1.0f;
    public float WindUpSpeed = 2.0f;

    /// <summary>
    /// True after the clip was played forward, so repeated matching notifications don't restart it.
    /// </summary>
    bool State;

    // Use this for initialization
    void Start()
    {
        if (Target == null)
        {
            Target = this.gameObject;
        }
        // Start does not call PropertyUpdated, so the current value has no effect until the first
        // notification.
        Prop = InteractionSystem.Depend(this.gameObject, this, VarName);

    }

    public void PropertyUpdated()
    {
        if (Prop.Value == "^")
        {
            return;
        }
        if (Prop.Value == VarValue)
        {
            if (!State)
            {
                Target.GetComponent<Animation>().Play(Anim.name);
                Target.GetComponent<Animation>()[Anim.name].time = 0.0f;
                // Plays forward from the start at WindDownSpeed; leaving the value plays it back
                // from the end at -WindUpSpeed.
                Target.GetComponent<Animation>()[Anim.name].speed = WindDownSpeed;
                State = true;
            }
        }
        else
        {
            if (State)
            {
                Target.GetComponent<Animation>().Play(Anim.name);
                Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
                Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
                State = false;
            }
        }
    }
}
