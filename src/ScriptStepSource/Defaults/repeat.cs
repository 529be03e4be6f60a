using UnityEngine;

/// <summary>
/// Finishes as soon as it begins and does nothing itself.
/// </summary>
public class repeat : ScriptStep {
	//Items You Can Count On Having
	
	#region Parameters
	#endregion

	#region Script-Specific Variables
	#endregion

	#region Script-Specific Functions
	#endregion

	#region ScriptStep Overidables
	public override void Begin()
	{
		Finished();
	}
	#endregion
}
