using UnityEngine;

/// <summary>
/// Finishes as soon as it begins and does nothing itself.
/// </summary>
public class cancel : ScriptStep {
	//Items You Can Count On Having, mostly a copy of the source code
	
	#region Parameters
	#endregion
	
	#region Script-Specific Variables
	#endregion

	#region ScriptStep Overloads
	//Begin Logic
	public override void Begin()
	{
		Finished(); //nothing to see here please move along
	}
	#endregion
}
