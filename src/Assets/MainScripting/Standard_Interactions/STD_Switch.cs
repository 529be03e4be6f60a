/*
 * Toggles a connected variable between SwitchOnValue and SwitchOffValue, keeping the interaction's
 * Name on the text for the next action. Interact plays the clip forward or backward, chosen from
 * the current value and AnimationTurnsOff, and leaves the flip to Update. Update applies the flip
 * once the clip has started and returned to normalized time zero. When no animation can be played,
 * Interact flips the value at once.
 */
using UnityEngine;

public class Switch: Interaction
{
	public string VariableName = string.Empty;
    public bool AnimationTurnsOff = true;
    public string SwitchOnText = "Turn On";
    public string SwitchOnValue = "1";
    public string SwitchOffText = "Turn Off";
    public string SwitchOffValue = "0";

    public GameObject Target;
    public AnimationClip Anim;

    AnimationState State;
    bool WasAnimating = false;

    SharedProperty SwitchValue;

    string OldVariableName = string.Empty;

	// Use this for initialization
	void Start () 
    {
        if (Target == null)
        {
            Target = this.gameObject;
        }

        SwitchValue = InteractionSystem.Connect(this.gameObject, VariableName);
        // Without a variable, the switch logs and returns before base.Start runs.
        if (SwitchValue == null)
        {
            Debug.LogError("Switch Function - Invalid Variable : " + VariableName);
            return;
        }
		string Sv = SwitchValue.Value;


		// Name offers the next action: off or unset shows SwitchOnText.
		if (Sv == string.Empty || Sv == SwitchOffValue) 
        {
			Name = SwitchOnText;
		}
        else
        {
			Name = SwitchOffText;
		}

        base.Start();
	}
	
    public override void Interact(Interactor I)
    {
        WasAnimating = false;

        // Any exception here, such as a missing Animation component or clip, falls through to
        // flipping the value immediately.
        try
        {
            Target.GetComponent<Animation>().Play(Anim.name);
            State = Target.GetComponent<Animation>()[Anim.name];

            // When off, the clip plays toward on, backward when AnimationTurnsOff and forward
            // otherwise; the on case mirrors this.
            if (SwitchValue.Value == SwitchOffValue)
            {
                if (!AnimationTurnsOff)
                {
                    State.time = 0.0f;
                    State.speed = 1.0f;
                }
                else
                {
                    State.normalizedTime = 1.0f;
                    State.speed = -1.0f;
                }
            }
            else
            {
                if (!AnimationTurnsOff)
                {
                    State.normalizedTime = 1.0f;
                    State.speed = -1.0f;
                }
                else
                {
                    State.time = 0.0f;
                    State.speed = 1.0f;
                }
            }
            Running = true;
            // Leaves the value flip to Update after the clip finishes.
            return;
        }
        catch
        {
        }

        // Immediate flip when there is no usable animation; Name then offers the opposite action.
        if (SwitchValue.Value == SwitchOffValue)
        {
            Name = SwitchOffText;
            SwitchValue.Set(SwitchOnValue);
            State = null;
        }
        else
        {
            Name = SwitchOnText;
            SwitchValue.Set(SwitchOffValue);
            State = null;
        }

        Running = false;
    }

	// Update is called once per frame
	void Update ()
    {
        

        // Nothing happens until an animation is tracked, including the rename check below.
        if (State == null)
        {
            return;
        }

        // Reconnects when VariableName changes at runtime. OldVariableName starts empty, so the
        // first tracked frame reconnects even if the name is unchanged.
        if (VariableName != OldVariableName)
        {
            if (SwitchValue != null)
            {
                SwitchValue.Unsubscribe(this.gameObject);
            }
            SwitchValue = InteractionSystem.Connect(this.gameObject, VariableName);
            OldVariableName = VariableName;
        }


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
                // Flips once the clip has left and returned to normalized time zero.
                if (SwitchValue.Value == SwitchOffValue)
                {
                    Name = SwitchOffText;
                    SwitchValue.Set(SwitchOnValue);
                    State = null;
                }
                else
                {
                    Name = SwitchOnText;
                    SwitchValue.Set(SwitchOffValue);
                    State = null;
                }
                Running = false;
            }
        }
    }
}
