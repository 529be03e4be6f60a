/*
 * Asks the DisplayModeBase on the main camera to refresh visibility, then finishes at once.
 */
using UnityEngine;
using System;

public class refreshvision : ScriptStep
{
	public String Target;
	
	public override void Begin ()
	{
		DisplayModeBase DB = Camera.main.GetComponent<DisplayModeBase>();
		DB.RefreshVisible();
		Finished ();
	}
}
