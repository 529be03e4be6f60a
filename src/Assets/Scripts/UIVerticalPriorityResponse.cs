/*
 * Gives its own GameObject priority in a UIVerticalManager and shows it while the bound property
 * is anything other than "0". When the value is "0", it removes the priority.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVerticalPriorityResponse : MonoBehaviour, ISharedPropertyUser
{
	public string PropertyName;

	public UIVerticalManager Manager;

	private SharedProperty SP;

	void Start()
	{
		this.SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
		this.PropertyUpdated();
	}

	void Update()
	{
		if(SP == null)
		{
			this.SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
			this.PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		// Any exception, such as one from a null SP or Manager, is caught and discarded, so the
		// call then has no further effect.
		try
		{
			if(this.SP.Value != "0")
			{
				this.Manager.SetPriority(this.gameObject, true);
				this.Manager.Show(this.gameObject);
			}
			else
			{
				this.Manager.SetPriority(this.gameObject, false);
			}
		}
		catch
		{
		}
	}
}
