/*
 * Abstract base for viewer components that hold a value range, a display format and the property
 * names that Sampler checks formulas against.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class DisplayComplexData : MonoBehaviour {

	public abstract void UpdateRequired();
	
	[HideInInspector] public float ViewMinimum;
	[HideInInspector] public float ViewMaximum;
	
	public float Minimum=0f;
	public float Maximum=100f;
	
	public string Format="{0} Deg C";
	
	public List<string> PropertiesAvailable = new List<string>();
	
	/// <summary>
	/// For example, a Minimum of 12.6 with the default Format gives "13 Deg C".
	/// </summary>
	public string MinimumAsString() {
		return string.Format(Format,string.Format("{0:0}",Minimum));
	}
	
	public string MaximumAsString() {
		return string.Format(Format,string.Format("{0:0}",Maximum));
	}
	
	public abstract Vector2 GetRange();
	
	
}
