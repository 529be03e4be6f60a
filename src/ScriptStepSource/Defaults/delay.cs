/*
 * Blocks the script until Duration seconds pass, or ends early while Space or the left mouse
 * button is held.
 */
using UnityEngine;

public class delay : ScriptStep {
	//Items You Can Count On Having
	
	#region Parameters
	public string Duration = "0.1";
	#endregion

	#region Script-Specific Variables
	float Timing = -1;
	float Dur = 0.1f;
	#endregion

	#region ScriptStep Overloads
	public override void Begin()
	{
		State = StepStyle.blocking;
		Timing = Time.time;
		try {
			// A value that does not parse leaves Dur unchanged, which is 0.1 by default.
			Dur = float.Parse( Duration );
		} catch {}
	}

	public override void Skip()
	{
		Finished();
	}

	//Check For Completion Periodically
	public override void OnUpdate()
	{
		if (( Time.time - Timing ) > Dur )
		{
			Finished();
		}
		if ( Input.GetKey( KeyCode.Space ) || Input.GetMouseButton( 0 ))
			Finished();
	}
	#endregion
}
