/*
 * Shows the named object and its whole subtree: every SharedVariable is marked visible and every
 * DisplayMode component is enabled, recursing depth-first through all children. The step finishes
 * at once, even when the target is not found.
 */
using UnityEngine;
using System;

public class enablevision : ScriptStep
{
	public String Target;
	
	public override void Begin ()
	{
		GameObject Targ = Parent.GetObjectByName(Target);
		if(Targ == null)
		{
			Debug.LogError ("UNABLE TO FIND TARGET: " + Target);
		}
		else
		{
			EnableVision(Targ);
		}
		Finished ();
	}
	
	void EnableVision(GameObject GO)
	{
		SharedVariable[] Shared = GO.GetComponents<SharedVariable>();
		foreach(SharedVariable SV in Shared)
		{
			SV.Visible = true;
		}	
		DisplayMode[] Displays = GO.GetComponents<DisplayMode>();
		foreach(DisplayMode DM in Displays)
		{
			DM.enabled = true;
		}
		for(int Index = 0; Index < GO.transform.childCount; Index ++)
		{
			EnableVision(GO.transform.GetChild(Index).gameObject);
		}
	}
}
