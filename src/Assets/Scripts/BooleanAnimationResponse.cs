/*
 * Drives two Animator booleans from a shared property that is bound by PropertyName. BooleanName
 * is true only when the value is "1", and UnknownName is true only when the value is "^". Update
 * retries the DependAlways binding on each frame for as long as SP is null.
 */
using UnityEngine;

public class BooleanAnimationResponse : MonoBehaviour, ISharedPropertyUser
{
	public string PropertyName;
	public string BooleanName;
	private SharedProperty SP;
	public string UnknownName = "Unknown";

	void Start()
	{
		SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
		this.PropertyUpdated();
	}

	void Update()
	{
		if(SP == null)
		{
			SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
			this.PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		// An Animator must be on the same GameObject. It is looked up again on every call.
		var C = GetComponent<Animator>();
		var Val = false;

		if(SP.Value == "1")
		{
			Val = true;
		}

		C.SetBool(this.BooleanName, Val);
		
		if(SP.Value == "^")
		{
			C.SetBool(this.UnknownName, true);
		}
		else
		{
			C.SetBool(this.UnknownName, false);
		}
	}
}
