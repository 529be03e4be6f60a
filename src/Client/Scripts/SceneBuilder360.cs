/*
 * Requests the 360 scene list for the server's environment and, when the XML reply arrives, fills
 * the scene set, adds map assets for positioned scenes and loads the camera chooser. BuildScene
 * starts the request; SceneDataArrived is its callback and clears the status message when it
 * finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class SceneBuilder360 : MonoBehaviour {
	public Scene360 SceneSet;
	public CameraList Chooser;
	public MapLoader Map;
	
	
	[System.Serializable]
	public class SceneItem
	{
		public string Name;
		public string Imagefile;
		public string Scenefile;
		public int ARDIID;
	}
	public List<SceneItem> SceneList = new List<SceneItem>();

	public void BuildScene()
	{
		ConnectionDetails.SetMessage( "Downloading Scenes" );
		
		ARDIServer Server = DataCore.GetCore().GetComponent< ARDIServer >();
		
		Debug.Log("Getting Scenes from 360/GetScenes?environment=" + Server.EnvironmentAsset);
		Server.CallAPI("360/GetScenes?environment=" + Server.EnvironmentAsset, SceneDataArrived);
	}
	
	void SceneDataArrived( string S )
	{
		XmlDocument XLoad = new XmlDocument();
		// With no resolver set, external resources referenced by the reply are not fetched while
		// parsing.
		XLoad.XmlResolver = null;
		
		try
		{
			XLoad.LoadXml( S );
		}
		catch ( System.Exception E )
		{
			Debug.LogError( "Failed to load XML due to parser errror - " + E.Message );
			return;
		}

		try
		{
			Debug.Log("Loading 360 Scenes...");
			XmlNodeList Elements = XLoad.GetElementsByTagName("scene");
			
			// Each scene element is read through its child tags: name, p2vr, image, id and
			// position. Any other tag is ignored.
			foreach ( XmlNode Node in Elements )
			{
				Scene360.Scene Scn;
				Scn = new Scene360.Scene();
				
				foreach ( XmlNode Child in Node.ChildNodes )
				{
					if ( Child.Name == "name" )
					{
						Scn.Name = Child.InnerText;
						Debug.Log("  Found Scene: " + Child.InnerText);
					}
					if ( Child.Name == "p2vr" )
					{
						Scn.SceneName = Child.InnerText;
					}
					if ( Child.Name == "image" )
					{
						Scn.TextureName = Child.InnerText;
					}
					if ( Child.Name == "id" )
					{
						Scn.ARDIID = int.Parse( Child.InnerText );
					}
					if ( Child.Name == "position" )
					{
						// The asset copies the name and id read so far, so the name and id tags
						// must come before position. Otherwise the asset gets empty or zero
						// values.
						MapLoader.MapAsset Asset = new MapLoader.MapAsset();
						Asset.Name = Scn.Name;
						
						
						// The position text is "x,y", for example "12.5,40" gives (12.5, 40). A
						// missing or non-numeric part throws and stops the whole load.
						string[] Parts = Child.InnerText.Split(',');
						Vector2 V = new Vector2();
						V.x = float.Parse( Parts[0] );
						V.y = float.Parse( Parts[1] );
						Asset.Position = V;
						Asset.ID = Scn.ARDIID;
						
						Map.Assets.Add( Asset );
					}
				}
				bool Exists = false;
				
				// Scenes whose id is already in the set are not added again, so repeated replies
				// do not duplicate scenes.
				foreach (Scene360.Scene SN in SceneSet.Scenes )
				{
					if ( SN.ARDIID ==  Scn.ARDIID )
					{
						Exists = true; break;
					}
				}
				
				if ( !Exists)
				{
					SceneSet.Scenes.Add( Scn );
				}
				
			}
			// The chooser is enabled and loaded only after every scene element has been read
			// without an exception.
			Chooser.enabled = true;
			Chooser.gameObject.SetActive( true );
			Chooser.Load( SceneSet );
		}
		catch ( System.Exception E )
		{
			Debug.Log( E.Message );
		}
		ConnectionDetails.SetMessage( string.Empty );
	}	
}
