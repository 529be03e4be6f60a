/*
 * Tints an Image from a shared variable bound by VarName. The first State whose Value equals the
 * variable's value supplies the colour. On destroy, it unsubscribes both its GameObject and
 * itself.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpriteUIColourResponse : MonoBehaviour, ISharedPropertyUser
{
	public Image ToUpdate;

	private SharedVariable Prop;

	private float Speed;
	public string VarName = string.Empty;
	
	public List<State> States = new List<State>();
	
	public class State
	{
		public string Value;
		public Color Colour;

		public State(string S, Color C)
		{
			this.Value = S;
			this.Colour = C;
		}
	}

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
			// Green is the fallback when no State matches, which includes an empty States list.
			var Colour = Color.green;

			foreach(var S in this.States)
			{
				if(Prop.Value == S.Value)
				{
					Colour = S.Colour;
					break;
				}
			}

			this.ToUpdate.color = Colour;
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
