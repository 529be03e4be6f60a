/*
 * Shows the map for the configured asset, either as a server map page opened in the browser or in
 * the in-app map panel.
 */
using UnityEngine;

public class MapSceneButton : MonoBehaviour {
	public MapLoader ML;
	public int ARDIID = 8;
	public string Mode = "POSITION";
	public void ShowMap()
	{
		// Any Mode other than exactly "GPS" uses the in-app map.
		if (Mode == "GPS") {
			ARDIServer SVR = DataCore.GetCore ().GetComponent<ARDIServer> ();
			Application.OpenURL (SVR.Sign ("http://" + SVR.WebURL + "/views/map?asset=" + ARDIID));
		} else {
			ML.gameObject.SetActive(true);
			// Set before Load, because Load starts the map list request that reads AssetID.
			ML.AssetID = ARDIID;
			ML.Load ();
		}
	}
}
