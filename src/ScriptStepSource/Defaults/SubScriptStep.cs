using UnityEngine;

/// <summary>
/// A step with no parameters and no overrides; all behaviour comes from ScriptStep.
/// </summary>
public class SubScriptStep : ScriptStep {
	//Items You Can Count On Having, mostly a copy of the source code
	
	#region Parameters
	#endregion

	#region Script-Specific Functions
	#endregion
}
