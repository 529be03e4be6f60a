/*
 * Blocks the script until the UI's Next button is pressed, showing Caption on the script panel.
 * The panel is turned on only if it is hidden, and IEnabledIt makes OnFinish and Cleanup hide it
 * only in that case.
 */
using UnityEngine;

public class waitforclick : ScriptStep {
	//Items You Can Count On Having
	#region Variables
	#endregion

	#region Parameters
	public string Caption = string.Empty;
	#endregion
	
	#region Script-Specific Variables
	float Timing = 0;
	bool IEnabledIt = false;
	#endregion

	#region Script-Specific Functions
	#endregion

	#region ScriptStep Overloads
	public override void Begin()
	{
		State = StepStyle.blocking;
		ScriptSystemNewUI SSUI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        if (!SSUI.UI.activeSelf) {
            SSUI.UI.SetActive(true);
            IEnabledIt = true;
        }
		SSUI.Caption.text = Caption;
		// Readies the button; OnUpdate unreadies it once NextPressed is seen.
		Parent.UI.ReadyButton(true);
	}

	//Check For Completion Periodically
	public override void OnUpdate()
	{
		if (Parent.UI.NextPressed)
		{
			Parent.UI.ReadyButton(false);
			Finished();
		}
	}

	public override void Cleanup()
	{
		ScriptSystemNewUI SSUI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
		if (IEnabledIt)
            SSUI.UI.SetActive(false);
	}

	public override void OnFinish()
	{
		ScriptSystemNewUI SSUI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
		// The Next object is hidden on finish in every case.
		SSUI.Next.SetActive(false);
		if (IEnabledIt)
            SSUI.UI.SetActive(false);
		base.OnFinish();
	}
	#endregion
}
