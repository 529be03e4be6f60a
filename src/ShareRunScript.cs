/*
 * A MonoBehaviour with empty Start and Update hooks, so attaching it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareRunScript : MonoBehaviour {
    
	void Start () {
		
	}
	
	void Update () {
		
	}
}
