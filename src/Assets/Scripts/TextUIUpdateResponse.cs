/*
 * Writes Prefix followed by a shared variable's string form into a Text in black. When the value
 * is "^", it shows "NO DATA" in grey instead. Binding is retried on each frame until Depend
 * returns a variable.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextUIUpdateResponse : MonoBehaviour, ISharedPropertyUser
{
	public Text ToUpdate;

	private SharedVariable Prop;

	private float Speed;
	public string VarName = string.Empty;
	public string Prefix = string.Empty;

	void Start()
	{
		this.Prop = (SharedVariable)InteractionSystem.Depend(gameObject, this, this.VarName);
		this.PropertyUpdated();
	}

	void Update()
	{
		if(this.Prop == null)
		{
			this.Prop = (SharedVariable)InteractionSystem.Depend(gameObject, this, this.VarName);
		}
	}

	public void PropertyUpdated()
	{
		if(this.Prop != null)
		{
			if(Prop.Value == "^")
			{
				this.ToUpdate.text = "NO DATA";
				this.ToUpdate.color = Color.grey;
			}
			else
			{
				this.ToUpdate.text = Prefix + Prop.AsString();
				this.ToUpdate.color = Color.black;
			}
		}
	}

	void OnDestroy()
	{
		// Unsubscribes both the GameObject and this component, the same pair that was passed to
		// Depend.
		if(Prop != null)
		{
			Prop.Unsubscribe(gameObject);
			Prop.Unsubscribe(this);
		}
	}
}
