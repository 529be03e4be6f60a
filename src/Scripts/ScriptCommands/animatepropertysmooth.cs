/*
 * Animates a property found through the interaction system, like animateproperty, but applies
 * SmoothStep twice for a flatter start and end. A quarter of the way through the duration, the
 * value has moved about 6.6% of the way instead of 15.6%.
 */
using UnityEngine;
using System;

public class animatepropertysmooth : ScriptStep 
{
	public String Target;
	private SharedProperty Prop;
	public String Value="100";
	public String Duration = "2";
	private float Timing = 2.0f;
	private float StartTime = -1.0f;
	private float FromValue;
	private float ToValue = 100.0f;
	public override void Begin ()
	{	
		Prop = InteractionSystem.GetProp(Target);
		if(Prop == null)
		{
			Finished();
		}
		try
		{
			Timing = float.Parse (Duration);
			ToValue = float.Parse (Value);
			FromValue = float.Parse(Prop.Value);
		}
		catch
		{}
		StartTime = Time.time;
	}
	
	public override void OnUpdate ()
	{
		float PercentDone = Mathf.SmoothStep(0.0f,1.0f,Mathf.SmoothStep(0.0f,1.0f,(Time.time - StartTime)/Timing));
		if(PercentDone >= 1.0f)
		{
			Prop.Set(Mathf.Lerp(FromValue,ToValue,PercentDone).ToString(),true);
			Finished();
			return;
		}
		Prop.Set(Mathf.Lerp(FromValue, ToValue, PercentDone).ToString(),true);
	}	
}
