/*
 * Plays a clip on a target and sets a linked variable to VariableValue once playback has begun and
 * the clip's normalized time is back at zero. With no clip, Interact sets the variable at once.
 */
using UnityEngine;

public class AnimateAndSet: Interaction
{
	public string VariableName = string.Empty;
	public string VariableValue = string.Empty;

    public GameObject Target;
    public AnimationClip Anim;

    AnimationState State;
    bool WasAnimating = false;

    SharedProperty Prop;

	// Use this for initialization
	void Start () 
    {
        if (Target == null)
        {
            Target = this.gameObject;
        }

        Prop = InteractionSystem.Link(this.gameObject, VariableName);
	}
	
    public override void Interact(Interactor I)
    {
        if (Anim != null)
        {
            Target.GetComponent<Animation>().Play(Anim.name);
            State = Target.GetComponent<Animation>()[Anim.name];
            // Running stays true until Update sees the clip finish.
            Running = true;
        }
        else
        {
            Prop.Set(VariableValue);
        }
    }

	// Update is called once per frame
	void Update ()
    {
        if (State == null)
        {
            return;
        }

        // Tracks the clip leaving and returning to zero; the set happens on the return.
        if (State.normalizedTime > 0.0)
        {
            if (!WasAnimating)
            {
                WasAnimating = true;
            }
        }
        else
        {
            if (WasAnimating)
            {
                Prop.Set(VariableValue);
                Running = false;
            }
        }
    }
}
