/*
 * Animator version of the analog response: the variable's position between Minimum and Maximum,
 * optionally reversed, becomes the normalized start time for state StateName on ToOperate.
 */
using UnityEngine;

public class MechanimAnalogAnimateResponse : MonoBehaviour, ISharedPropertyUser
{
    SharedVariable Prop;
    public string VarName = string.Empty;

    public string StateName;
    public int Layer;
    
    public bool Reverse;
    int FrameDelay = 0;

    public Animator ToOperate;
    Animator Anm;
    // Use this for initialization
    void Start()
    {
        Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
        Anm = this.gameObject.GetComponent<Animator>();

        // Poses for the current value only when the variable was found.
        if (Prop != null)
        {
            PropertyUpdated();
        }
    }

    public void PropertyUpdated()
    {
        if (Prop.Value == "^")
        {
            return;
        }
        // Non-numeric text throws here; when called from Notify, the exception is logged there.
        float Fv = float.Parse(Prop.Value);
        float T = (Fv - Prop.Minimum) / (Prop.Maximum - Prop.Minimum);

        if (Reverse)
        {
            T = 1.0f - T;
        }

        // Example: a range of 0 to 10 and a value of 4 give T = 0.4, so the state starts 40% of
        // the way through.
        ToOperate.Play(StateName, -1, T);
        
        FrameDelay = 3;
    }
}
