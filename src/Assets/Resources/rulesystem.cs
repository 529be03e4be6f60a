using UnityEngine;
using System;

public class rulesystem : ScriptStep 
{
	public String On = "yes";
	/// <summary>
	/// Kept static so the object is still reachable after deactivation, because GameObject.Find
	/// returns only active objects.
	/// </summary>
	static GameObject PlantRules;
	
	public override void Begin ()
	{
		GameObject MyPlantRules = GameObject.Find("Plant Rules");
		if(MyPlantRules==null)
		{
			MyPlantRules = PlantRules; // turned off by an earlier step, so no longer found by name
		}
		PlantRules = MyPlantRules;
		if(MyPlantRules!=null)
		{
			// Only the exact lowercase "yes" activates; any other value deactivates.
			if(On == "yes")
			{
				MyPlantRules.active = true;
			}
			else
			{
				MyPlantRules.active = false;
			}
		}
		Finished();
	}
}
