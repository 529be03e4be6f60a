/*
 * Interacting flips State, enables or disables every listed behaviour to match, and sets Name to
 * the label for the next action: OffName while on, OnName while off.
 */
using UnityEngine;

public class ToggleEffects : Interaction
{
	public bool State = false;
	public string OnName = "Turn On";
	public string OffName = "Turn Off";

	public MonoBehaviour[] Behaviours;
	
	public override void Interact (Interactor I)
	{
		if(State == false)
		{
			State = true;
		}
		else
		{
			State = false;
		}
		
		foreach(MonoBehaviour MB in Behaviours)
		{
			MB.enabled = State;
		}
		
		if(State == false)
		{
			Name = OnName;
		}
		else
		{
			Name = OffName;
		}
		
	}
}
