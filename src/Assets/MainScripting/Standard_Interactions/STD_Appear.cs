/*
 * Shows and hides a target object with an animation, keeping the state in a connected variable and
 * switching the interaction's Name between AppearText and DisappearText. Interact picks the clip
 * direction from the current value and AnimationTurnsOff. Before appearing, it activates the
 * target tree and parents it under this object. Update waits for the clip to start and return to
 * normalized time zero, then flips the variable and label and, when hiding, deactivates the target
 * tree.
 */
using UnityEngine;

public class Appear: Interaction
{
	public string VariableName = string.Empty;
    public bool AnimationTurnsOff = true;
    public string AppearText = "Turn On";
    public string AppearValue = "1";
    public string DisappearText = "Turn Off";
    public string DisappearValue = "0";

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

        Prop = InteractionSystem.Connect(this.gameObject, VariableName);
		string Sv = Prop.Value;

		// Name offers the available action: hidden or unset shows AppearText.
		if (Sv == string.Empty || Sv == DisappearValue) 
        {
			Name = AppearText;
		}
        else
        {
			Name = DisappearText;
		}

        base.Start();
	}
	
    public override void Interact(Interactor I)
    {
        // Cleared so Update waits for this playback to start before treating time zero as the end.
        WasAnimating = false;
        Target.GetComponent<Animation>().Play(Anim.name);
        State = Target.GetComponent<Animation>()[Anim.name];

        // Currently shown: play the clip to hide, backward when AnimationTurnsOff, forward
        // otherwise.
        if (Prop.Value == AppearValue)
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
            // Currently hidden: the target tree is activated and reparented under this object
            // before the clip runs, so the appearing animation is visible.
            Activate(Target, true);
            
            Target.transform.parent = this.gameObject.transform;
            Debug.Log("Setting Parent!");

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
    }

    /// <summary>
    /// Sets children before the parent, recursing through the whole tree.
    /// </summary>
    void Activate(GameObject GO, bool en)
    {
        for (int I = 0; I < GO.transform.childCount; I++)
        {
            Activate(GO.transform.GetChild(I).gameObject, en);
        }
        GO.active = en;
    }
	// Update is called once per frame
	void Update ()
    {
        if (State == null)
        {
            return;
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
                // The value is flipped only here, after the clip has finished.
                if (Prop.Value == DisappearValue)
                {
                    Name = DisappearText;
                    Prop.Set(AppearValue);
                    State = null;
                }
                else
                {
                    Name = AppearText;
                    Prop.Set(DisappearValue);
                    State = null;
                    // Hiding deactivates the target tree once the clip is done.
                    Activate(Target, false);                    
                }
                Running = false;
            }
        }
    }
}
