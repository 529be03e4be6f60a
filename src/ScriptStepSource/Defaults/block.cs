using UnityEngine;

/// <summary>
/// Holds the script until Parent.AnyWaiting reports no step waiting.
/// </summary>
public class block : ScriptStep {
	//Items You Can Count On Having, mostly a copy of the source code
	
	#region Parameters
	#endregion

	#region Script-Specific Functions
	#endregion

	#region ScriptStep Overloads
	public override void Begin()
	{
		State = StepStyle.blocking;
	}

	//Check For Completion Periodically
	public override void OnUpdate()
	{
		//Check For Status Finish
		if (!Parent.AnyWaiting())
		{
			Finished();
		}
	}
	#endregion
}
