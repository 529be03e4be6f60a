/*
 * Declares a serializable relationship record and a component holding an array of them, editable
 * in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class RelDetail
{
	public string Name;
	public string Forwards;
	public string ForwardsString;
	public string Backwards;
	public string BackwardsString;
	public string[] FlowVariables;
	public Color Colour;
	public bool Thin;
	public int ID;
	public bool Energy;
}

public class RelationshipDetails : MonoBehaviour 
{
	public RelDetail[] Relationships;
}
