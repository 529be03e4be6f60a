/*
 * SwapMaterials walks a GameObject and all its descendants, replacing each renderer material whose
 * name matches a pair's Desktop material with that pair's Mobile material.
 */
using UnityEngine;
using System;

using UnityEngine.UI;

[Serializable]
public class SwapMat {
	public Material Desktop;
	public Material Mobile;
}

public class MobileMaterial : MonoBehaviour {
	public SwapMat[] Swap;
	
	void SwapMaterials(GameObject GO) {
		if(GO.GetComponent<Renderer>() != null) {
			Material[] Mat = GO.GetComponent<Renderer>().materials;
			for(int i = 0; i < Mat.Length; i++) {
				// Instanced materials carry the " (Instance)" suffix, so it is stripped before
				// comparing; the edited array is then written back.
				string MatName = Mat[i].name.Replace(" (Instance)", string.Empty);
				foreach(SwapMat SM in Swap) {
					if(MatName == SM.Desktop.name) {
						Mat[i] = SM.Mobile;
					}
				}
			}
			GO.GetComponent<Renderer>().materials = Mat;
		}
		for(int i = 0; i < GO.transform.childCount; i++) {
				GameObject Gi = GO.transform.GetChild(i).gameObject;
		
				SwapMaterials(Gi);
		}
	}
	
	// Use this for initialization
	void Start () {
	}
}
