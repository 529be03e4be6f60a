/*
 * Poses a legacy animation clip from a numeric variable: the value's position between the
 * variable's Minimum and Maximum becomes the clip's normalized time, optionally reversed. Each
 * notification sets the time and plays the clip, and Update stops the Animation component three
 * frames later.
 */
using UnityEngine;

public class AnalogAnimateResponse : MonoBehaviour, ISharedPropertyUser
{
    SharedVariable Prop;
    public string VarName = string.Empty;

    public AnimationClip Anim;
    AnimationState ActiveAnim;

    public bool Reverse;
    int FrameDelay = 0;

    // Use this for initialization
    void Start()
    {
        Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
        // Poses the clip for the value present at start.
        PropertyUpdated();
    }

    public void Update()
    {
        if (FrameDelay > 0)
        {
            FrameDelay--;
            if (FrameDelay <= 0)
            {
                // Playback stops three frames after the last value change.
                this.gameObject.GetComponent<Animation>().Stop();
            }
        }
    }

    public void PropertyUpdated()
    {
        if (Prop.Value == "^")
        {
            return;
        }

        float Fv = Prop.AsFloat;
        // Example: Minimum 0, Maximum 100 and value 25 give T = 0.25, or 0.75 with Reverse.
        float T = (Fv - Prop.Minimum) / (Prop.Maximum - Prop.Minimum);

        if (ActiveAnim == null)
        {
            ActiveAnim = this.gameObject.GetComponent<Animation>()[Anim.name];
        }

        // Slow speed so the clip barely advances from the set time before Update stops it.
        ActiveAnim.speed = 0.1f;

        if (Reverse)
        {
            ActiveAnim.normalizedTime = 1.0f - T;
        }
        else
        {
            ActiveAnim.normalizedTime = T;
        }

        this.gameObject.GetComponent<Animation>().Play(Anim.name);
        FrameDelay = 3;
    }
}
