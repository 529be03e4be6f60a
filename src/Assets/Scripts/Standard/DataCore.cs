/*
 * Finds a shared core GameObject and loads default assets from a fixed Resources folder, giving
 * null if an asset is missing or of another type.
 */
using UnityEngine;

public class DataCore : MonoBehaviour {
		
	public static bool LoadedBaseScene=false;	
	public static GameObject Core=null;
	
	public bool KeepAlive;
	
    public static GameObject LoadDefaultPrefab(string Pth) {
        return (Resources.Load("Ixvolix/Default/"+ Pth) as GameObject);
    }
	
	public static Material LoadDefaultMaterial(string Pth) {
		return (Resources.Load("Ixvolix/Default/" + Pth) as Material);
	}
        
	public static GameObject GetCore() {
		if(Core!=null) return Core;
		GameObject Atpt=GameObject.Find("DataCore");
		if(Atpt!=null) {
			Core=Atpt;
			return Core;	
		}
		// Without a main camera this throws and null is returned, leaving Core unset so later
		// calls look again.
		try{ Core=Camera.main.gameObject; } catch { return null;}
		return Core;
	}
	
	void Start() {
		if(KeepAlive) {
			UnityEngine.Object.DontDestroyOnLoad(this);	
		}
	}
	
}
