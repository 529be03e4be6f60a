/*
 * Fades the screen to black over one second, sets an optional connected variable at full black,
 * then fades back over one second, stepping through stages in OnGUI.
 */
using UnityEngine;

public class ScreenFade: Interaction
{
	public string VariableName = string.Empty;
	public string VariableValue = string.Empty;

	SharedProperty Prop;

    public bool AndBackAgain = true;

	public Texture2D Black;

	float Timing = -1.0f;
	int Step = 0;
    // Use this for initialization
    void Start()
    {
        if (VariableName != string.Empty)
        {
            Prop = InteractionSystem.Connect(this.gameObject, VariableName);
        }
        base.Start();
    }

    public override void Interact (Interactor I)
	{
		Timing = Time.time;
		Step = 1;
	}


	void OnGUI()
	{
		// Stages are checked in reverse order, so a stage advanced below is not run again in the
		// same call.
		if (Step == 3) 
        {
			float T = Time.time - Timing;
			
			if (T >= 1.0f)
            {
				Timing = Time.time;
				T = 1.0f;
				Step = 0;			
			}

			// Alpha falls from 1 to 0 for the fade back.
			T = 1.0f - T;
			GUI.color = new Color(1.0f, 1.0f, 1.0f, T);
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), Black);
			GUI.color = Color.white;
		}

		if (Step == 2) 
        {
			Step = 3;
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), Black);
            // The variable is set while the screen is fully black.
            if (Prop != null)
            {
                Prop.Set(VariableValue);
            }
		}

		if (Step == 1) 
        {
			
			float T = Time.time - Timing;
			
			if (T >= 1.0f)
            {
				Step = 2;
				Timing = Time.time;
				T = 1.0f;			
			}

			// Alpha rises with elapsed time, e.g. 0.25 seconds in gives 0.25.
			GUI.color = new Color(1.0f, 1.0f, 1.0f, T);
			GUI.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), Black);
			GUI.color = Color.white;
		}
	}
}
