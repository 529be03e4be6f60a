/*
 * Records a display mode's materials on its object; at Start it stores the renderer's current
 * materials in Normal and hides the renderer when the mode is alternate-only.
 */
using UnityEngine;

public class DisplayMode : MonoBehaviour {
	
	public enum Visibility {always,alternateonly,normalonly}
	
	public string Name="Thermal";
	
	[HideInInspector]
	public Material[] Normal;
	
	public Material Mat;
	public Material Differential;
	public bool ShowShadows;	
	public Visibility Visible=Visibility.always;
	public MonoBehaviour[] ActiveBehaviours;
	public bool IncludeChildren;
	
	// Use this for initialization
	void Start () {
		MeshRenderer Mesh=GetComponent<MeshRenderer>();
		if(Mesh==null) {
			Debug.Log("Display Mode has been placed on " + gameObject.name + " with no renderer!");
			return;
		}
		// Reading materials gives this renderer its own material instances.
		Normal=Mesh.materials;
		if(Visible==Visibility.alternateonly) {
			Mesh.enabled=false;
		}
	}
	
}
