using UnityEngine;

/// <summary>
/// Holds behaviour names as strings, set in the inspector.
/// </summary>
public class DisableForMobile : MonoBehaviour {
	public string[] Behaviours;
	// Use this for initialization
	void Start () {
	}
}
