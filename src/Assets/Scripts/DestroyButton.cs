/*
 * Removes the AROverlayInstance component from the parent of ToDestroy, then destroys ToDestroy.
 * ToDestroy must have a parent.
 */
using UnityEngine;

public class DestroyButton : MonoBehaviour
{
	public GameObject ToDestroy;

	public void DestroyObject()
	{
		var Cont = ToDestroy.transform.parent.gameObject;
		var Instance = Cont.GetComponent<AROverlayInstance>();
		GameObject.Destroy(Instance);
		GameObject.Destroy(this.ToDestroy);
	}
}
