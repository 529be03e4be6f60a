using UnityEngine;
using System;

public class setproperty : ScriptStep 
{
	public String target;
	public String amount;
	
	/// <summary>
	/// Passes target and amount to InteractionSystem.SetValue as given and finishes at once.
	/// </summary>
	public override void Begin ()
	{
		//call the interaction system with the target and amount...
		InteractionSystem.SetValue(target,amount);
		Finished ();
	}
}
