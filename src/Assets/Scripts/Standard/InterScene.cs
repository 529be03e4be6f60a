/*
 * Holds asset selection and server login values across scene loads. Get creates the GameObject
 * named InterScene on first use, marks it to survive loads, and returns the cached one afterwards.
 */
using UnityEngine;

public class InterScene : MonoBehaviour {
	
	public int AssetNumber;
	public int FocusAsset;
	public static InterScene Core=null;
	public string ServerURL=string.Empty;
	public string Username=string.Empty;
	public string Password=string.Empty;
	public string AuthKey=string.Empty;
	
	public static InterScene Get() {
		if(Core==null){
			Core=new GameObject().AddComponent<InterScene>();
			Core.name="InterScene";
			DontDestroyOnLoad(Core);
			return Core;
		} else return Core;
	}
	
	void Start() {
		DontDestroyOnLoad(this);	
	}
	
}
