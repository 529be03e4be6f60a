/*
 * Attaches a string name to a game object, with no behaviour.
 */
using UnityEngine;

public class DisplayRegion : MonoBehaviour 
{
	public string Name;
}
