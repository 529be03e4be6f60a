/*
 * Hides the named object and its whole subtree: every SharedVariable is marked not visible and
 * every DisplayMode component is disabled, recursing depth-first through all children. The step
 * finishes at once, even when the target is not found.
 */
using UnityEngine;
using System;

public class disablevision : ScriptStep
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
			DisableVision(Targ);
		}
		Finished ();
	}
	
	void DisableVision(GameObject GO)
	{
		SharedVariable[] Shared = GO.GetComponents<SharedVariable>();
		foreach(SharedVariable SV in Shared)
		{
			SV.Visible = false;
		}	
		DisplayMode[] Displays = GO.GetComponents<DisplayMode>();
		foreach(DisplayMode DM in Displays)
		{
			DM.enabled = false;
		}
		for(int Index = 0; Index < GO.transform.childCount; Index ++)
		{
			DisableVision(GO.transform.GetChild(Index).gameObject);
		}
	}
}
