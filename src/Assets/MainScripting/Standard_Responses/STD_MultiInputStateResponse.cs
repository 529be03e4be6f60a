/*
 * Combines several watched properties into one status string written to WriteProperty. Each entry
 * pairs a property name with a target value and a state label. On any notification, the label of
 * the last entry whose property equals its target is written, or DefaultPropertyValue if none
 * match. Entries whose property can't be found at start are retried each frame until all resolve.
 */
using UnityEngine;
using System;

public class MultiInputStateResponse : MonoBehaviour, ISharedPropertyUser
{
	/// <summary>
	/// False while any entry's property is still unresolved.
	/// </summary>
	bool AllDone;

	[Serializable]
	public class MultiInputProperty
	{
		public string
			Property = string.Empty,
			TargetValue = string.Empty,
			State = string.Empty;

		[HideInInspector]
		public SharedProperty Prop;
	}

	public MultiInputProperty[] Properties;
    public string WriteProperty = string.Empty;
    public string DefaultPropertyValue = "Offline";

    // Use this for initialization
    void Start()
    {
		AllDone = true;
		for (int I = 0; I < Properties.Length; I++) {
			Properties[I].Prop = InteractionSystem.Depend(this.gameObject, this, Properties[I].Property);
			if (Properties[I].Prop == null)
            {
                AllDone = false;
            }
		}

        // Writes an initial state even if some entries are unresolved; those simply never match.
        PropertyUpdated();
    }

	void Update ()
    {
		if (!AllDone) {
			AllDone = true;
			for (int I = 0; I < Properties.Length; I++) {
				// Requests every entry again, resolved or not, until all are found.
				Properties[I].Prop = InteractionSystem.Depend(this.gameObject, this, Properties[I].Property);
				if (Properties[I].Prop == null) {
					AllDone = false;
				}
			}
		}
	}
	public void PropertyUpdated()
    {
		string NewState = DefaultPropertyValue;
		for (int I = 0; I < Properties.Length; I++) {
			// Later entries overwrite earlier matches, so array order sets priority.
			if (Properties[I].Prop != null && Properties[I].Prop.Value == Properties[I].TargetValue) {
				NewState = Properties[I].State;
			}
		}
        
		InteractionSystem.SetValue(WriteProperty, NewState);

    }
}
