/*
 * Animates a shared property from its current numeric value to a target over Duration seconds.
 * Begin resolves the property by name on the Within object, then uniquely among that object's
 * descendants, then through the interaction system. OnUpdate writes eased intermediate values as
 * strings each frame until it finishes.
 */
using UnityEngine;
using System;

public class animateproperty : ScriptStep 
{
	public String Target;
	private SharedProperty Prop;
	public String Value="-1";
	public String Amount = "-1";
	public String Duration = "2";
	public String Within = string.Empty;
	private float Timing = 2.0f;
	private float StartTime = -1.0f;
	private float FromValue;
	private float ToValue = 100.0f;
	public override void Begin ()
	{
		
		// Value takes precedence, and Amount is used only when Value is left at "-1".
		string Truth = Value;
		if(Truth=="-1")
		{
			Truth = Amount;
		}
		if(Within!=string.Empty)
		{
			GameObject Parent = VEAssetHierarchy.Find(Within);
			if(Parent == null)
			{
				Debug.Log ("Unable to locate asset");
				Finished();
				return;
			}
			SharedProperty[] Property = Parent.GetComponents<SharedProperty>();
			foreach (SharedProperty P in Property)
			{
				if(P.Name == Target)
				{
					Prop = P;
				}
			}
			// Among descendants the name must be unique: a second match clears Prop and stops the
			// search, which leaves the lookup to the interaction system below.
			if(Prop == null)
			{
				Property = Parent.GetComponentsInChildren<SharedProperty>();
				foreach(SharedProperty P in (Property))
				{
					if(P.Name == Target)
					{
						if(Prop==null)
						{
							Prop = P;
						}
						else
						{
							Prop = null;
							break;
						}
					}				
				}
			}
		}
		if(Prop == null)
		{
			Prop = InteractionSystem.GetProp(Target);
		}
		if(Prop == null)
		{
			Debug.Log ("Unable to animate - couldn't find property " + Target);
			Finished();
			return;
		}
		// Unparseable text keeps the defaults: 2 seconds, a target of 100 and a start of 0.
		try
		{
			Timing = float.Parse (Duration);
			ToValue = float.Parse (Truth);
			FromValue = float.Parse(Prop.Value);
		}
		catch
		{}
		StartTime = Time.time;
	}
	
	public override void OnUpdate ()
	{
		float PercentDone = Mathf.SmoothStep(0.0f,1.0f,(Time.time - StartTime)/Timing);
		if(PercentDone >= 1.0f)
		{
			// SmoothStep has clamped PercentDone to 1, so this write is exactly ToValue.
			Prop.Set(Mathf.Lerp(FromValue,ToValue,PercentDone).ToString(),true);
			Finished();
			return;
		}
		Prop.Set(Mathf.Lerp(FromValue, ToValue, PercentDone).ToString(),true);
	}	
}
