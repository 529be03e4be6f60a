/*
 * Opens the 360 scene whose name matches SceneName or the parent object's name, then closes the
 * map.
 */
using UnityEngine;

public class Open360Scene : MonoBehaviour {

	public Scene360 Scn;
	public MapLoader Mapper;
	public int SceneIndex ;
	public string SceneName = string.Empty;

	public void OpenScene()
	{
		int Snum = -1;
		foreach ( Scene360.Scene S in Scn.Scenes )
		{
			Snum++;
			if ( S.Name == SceneName || ( transform.parent != null && S.Name == transform.parent.gameObject.name ) )
			{
				// If no scene matches, SceneIndex keeps its assigned value.
				SceneIndex = Snum;
				break;
			}
		}
		Scn.enabled = true;
		Scn.MoveToScene(Scn.Scenes[SceneIndex].ARDIID);
		Mapper.Close();
	}

}
