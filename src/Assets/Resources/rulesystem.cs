using UnityEngine;
using System;

public class rulesystem : ScriptStep 
{
	public String On = "yes";
	
	public override void Begin ()
	{
		GameObject MyPlantRules = GameObject.Find("Plant Rules");
		if(MyPlantRules!=null)
		{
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
