/*
 * Shows ZeroText or OneText in a Text from a shared variable bound by VarName, or "NO DATA" when
 * the value is "^". Binding is retried on each frame until Depend returns a variable, and the
 * component unsubscribes on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextUIBoolResponse : MonoBehaviour, ISharedPropertyUser
{
	public Text ToUpdate;

	private SharedVariable Prop;

	private float Speed;
	public string VarName = string.Empty;
	public string ZeroText = "Off";
	public string OneText = "On";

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
			}
			else if(Prop.Value != "0")
			{
				this.ToUpdate.text = this.OneText;
			}
			else
			{
				this.ToUpdate.text = this.ZeroText;
			}
		}
	}

	void OnDestroy()
	{
		if(Prop != null)
		{
			Prop.Unsubscribe(gameObject);
			Prop.Unsubscribe(this);
		}
	}
}
