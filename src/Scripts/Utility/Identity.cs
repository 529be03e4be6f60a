/*
 * Marks a game object as a named entity and finds which objects belong to it. GetObjectsKnownBy
 * walks the hierarchy under an Identity, and GetObjectsUnder first climbs to the nearest Identity
 * above an object. Get and Follow chase Redirect links to the Identity that finally stands for the
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Identity : MonoBehaviour {

	public string Name;
	public string Description;
	public string TagName;
	public bool Searchable = true;
	public Vector3 ViewOffset = Vector3.zero;
	public GameObject Redirect;
	public int ARDIID;
	public bool Secondary = false;
	
	public static GameObject[] GetObjectsKnownBy(Identity I) {
		List<GameObject> Found = new List<GameObject>();
		List<GameObject> Q = new List<GameObject>();
		Q.Add(I.gameObject);
		while (Q.Count > 0) {
			GameObject Seek = Q[0];
			Identity T = Seek.GetComponent<Identity>();
			// A child with its own Identity, tagged "Effect", or on another layer is dropped
			// together with its whole subtree, because its children are never queued.
			if (T != null && T != I) {
				Q.RemoveAt(0);
				continue;
			} else if (Seek.tag == "Effect") {
				Q.RemoveAt(0);
				continue;
			} else if (Seek.layer != I.gameObject.layer) {
				Q.RemoveAt(0);
				continue;
			}
			Found.Add(Seek);
			for (int t=0; t<Seek.transform.childCount; t++) {
				Q.Add(Seek.transform.GetChild(t).gameObject);
			}
			Q.RemoveAt(0);
		}
		return Found.ToArray();
	}

	public static GameObject[] GetObjectsUnder(GameObject G) {
		Transform par = G.transform;
		Identity id = null;
		while (par != null) {
			id = par.gameObject.GetComponent<Identity>();
			if (id != null) {
				return GetObjectsKnownBy(id);
			}
			par = par.parent;
		}
		// Returns null rather than an empty array when neither G nor any ancestor has an Identity.
		return null;
	}

	public static Identity Get(GameObject G) {
		Identity D = G.GetComponent<Identity>();
		if (D == null) {
			return null;
		}
		// Follows Redirect until an Identity without one is reached.
		while (D.Redirect != null) {
			D = D.Redirect.GetComponent<Identity>();
		}
		return D;
	}

	public Identity Follow() {
		if (Redirect == null) {
			return this;
		}
		Identity D = Redirect.GetComponent<Identity>();
		while (D.Redirect != null) {
			D = D.Redirect.GetComponent<Identity>();
		}
		return D;
	}
}
