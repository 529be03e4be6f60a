using UnityEngine;

public class scriptresumelivedata : ScriptStep {
	//Items You Can Count On Having
	
	#region Parameters
	#endregion
	
	#region Script-Specific Variables
	#endregion

	#region ScriptStep Overloads
	//Begin Logic
	public override void Begin()
	{
		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		// Without a DynamicServerSource on the core, it returns without calling Finished.
		if ( DSS == null )
		{
			Debug.Log("DSS Not Found");
			return;
		}
		DSS.Unpause();
		Finished(); //nothing to see here please move along
	}
	#endregion
}
