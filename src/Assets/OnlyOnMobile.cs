/*
 * On non-mobile platforms, Start destroys this object and, recursively, all of its descendants, so
 * it remains only on mobile.
 */
using UnityEngine;

public class OnlyOnMobile : MonoBehaviour {

	void DestroyAllChildren(GameObject GO) {
		for(int i = 0; i < GO.transform.childCount; i++) {
			GameObject G = GO.transform.GetChild(i).gameObject;
			
			DestroyAllChildren(G);
		}
		Destroy(GO);
	}
	
	// Use this for initialization
	void Start () {
		if (!Application.isMobilePlatform)
			DestroyAllChildren(gameObject);
	}
}
