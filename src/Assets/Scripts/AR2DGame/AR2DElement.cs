/*
 * Fetches one asset's description as XML from the server that ARDIServer points at, and turns it
 * into a 2D panel of labelled rows under BaseObject, with live values bound to a data feed. The
 * parameterless Refresh attaches an overlay component, shows the Loading prefab and starts
 * RequestAsset. That coroutine stores the parsed reply in ARDIDoc and passes the asset node to
 * CreateTwoD, which instantiates Prefab and calls ShowInfo. ShowInfo picks a layout from Mode:
 * ShowMenu, ShowRels or the full property view. The full view builds rows from the Templates
 * children and stacks them downward with a running offset. It creates SharedVariable bindings,
 * collects them in VariableNames and pushes them to DynamicServerSource, and records TEXT rows in
 * POb so that "pchange" messages reaching IncomingMessage can rewrite them later. Refresh(string)
 * rebuilds from the cached ARDIDoc without a new request, so it needs a completed request first.
 */
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class AR2DElement : MonoBehaviour, IAR2D
{
	public GameObject Marker;
	public GameObject Ident;
	public GameObject Info;

	/// <summary>
	/// Prefab cloned by CreateError; ShowError writes the message into the second child of its
	/// first child, so the prefab must keep that layout.
	/// </summary>
	public GameObject Error;
	public GameObject Multiple;
	/// <summary>
	/// Prefab cloned by LoadingIndicator as the only child of BaseObject while a request is in
	/// flight; it needs a RectTransform for centring.
	/// </summary>
	public GameObject Loading;

	public GameObject LockButton;

	/// <summary>
	/// Its children are the row templates, looked up by upper-cased name (for example "URL",
	/// "TEXT", "SECTION", "MEASUREMENT"); two children whose names match after upper-casing make
	/// Dictionary.Add throw while the lookup table is built.
	/// </summary>
	public GameObject Templates;

	public Sprite BackButton;

    /// <summary>
    /// Asset id as a string, set by RequestAsset before the request is sent; IncomingMessage
    /// accepts a "pchange" message only when the message's first field equals it.
    /// </summary>
    private string ARDIID = string.Empty;

	/// <summary>
	/// Chooses the layout in ShowInfo: "menu" gives ShowMenu, "relationships" gives ShowRels, and
	/// any other value, including the "Details" set by Refresh(string), gives the full property
	/// view.
	/// </summary>
	private string Mode = string.Empty;

	/// <summary>
	/// Last parsed server reply; Refresh(string) rebuilds from it, so it must be non-null before
	/// that is called.
	/// </summary>
	private XmlDocument ARDIDoc;

	private int MarkerID;
	private GameObject Overlay;
	/// <summary>
	/// Current loading indicator instance; it is destroyed when a new one is shown and when
	/// CreateTwoD starts building a panel.
	/// </summary>
	private GameObject Loader;

	/// <summary>
	/// Cleared each time a loading indicator is shown, and flipped by ToggleLoadingLock while the
	/// request is pending.
	/// </summary>
	private bool LockWhenLoaded;
	private int LoadingMarkerID;

	/// <summary>
	/// Panel root cloned by CreateTwoD. The full view needs IconList and UIVerticalManager
	/// components on it, plus children named Heading, FullName, Panel, ScrollRegion, Details and
	/// Description.
	/// </summary>
	public GameObject Prefab;
	/// <summary>
	/// Asset id that the parameterless Refresh requests.
	/// </summary>
	public int ActiveARDIID;

	/// <summary>
	/// The previous indicator is destroyed first, so repeated calls never stack indicators.
	/// Everything else under BaseObject is also cleared, which leaves the new indicator as the only
	/// child to show. LoadingMarkerID records the id it was shown for.
	/// </summary>
	private void LoadingIndicator(GameObject Ovr, int ID=0)
	{
		if (Loader != null) {
			GameObject.Destroy (Loader);
		}
		Loader = null;

		CleanObject (BaseObject);

		GameObject Temp=Instantiate (Loading);
		LockWhenLoaded = false;
		Temp.transform.SetParent (BaseObject.transform);

		Temp.transform.localPosition = Vector3.zero;
		Temp.transform.localRotation = Quaternion.identity;
		Temp.transform.localScale = Vector3.one;

		// Setting both localPosition and anchoredPosition to zero centres the indicator on its
		// parent's anchor, whatever offset the prefab was saved with.
		RectTransform rc = Temp.GetComponent<RectTransform> ();
		rc.localPosition = new Vector3 (0, 0, 0);
		rc.anchoredPosition = Vector3.zero;
		LoadingMarkerID = ID;

		Temp.SetActive (true);

		Loader = Temp;
	}

	public void ToggleLoadingLock()
	{
		LockWhenLoaded = !LockWhenLoaded;
	}

	/// <summary>
	/// AddComponent adds a new AROverlayInstance on every call rather than reusing one, and the
	/// parameterless Refresh calls this each time; Original points the overlay back to this
	/// element's GameObject.
	/// </summary>
	public void SetOverlay(GameObject Ovr)
	{
		Overlay=Ovr;
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        AROverlayInstance Ao = BaseObject.AddComponent<AROverlayInstance>();
        Ao.Original = this.gameObject;
    }

	public GameObject LocationPointer;

	public GameObject BaseObject;

	/// <summary>
	/// A null object is ignored. Unity's Destroy only takes effect at the end of the frame, so the
	/// child count and the indices stay stable while the loop runs. For the same reason, the
	/// children still count towards IsOpen until that frame ends.
	/// </summary>
	private void CleanObject(GameObject G)
	{
		if (G == null) {
			return;
		}

		for (int i = 0; i < G.transform.childCount; i++) {
			GameObject.Destroy (G.transform.GetChild (i).gameObject);
		}
	}

	/// <summary>
	/// Calling this with the mode that is already set toggles back to the full view. For example,
	/// with Mode "menu", Refresh("menu") sets "Details", and Refresh("relationships") sets
	/// "relationships". The panel is then rebuilt from ARDIDoc, with no new request.
	/// </summary>
	public void Refresh(string X)
	{
		Debug.Log ("Refreshing AR Instance");
		bool NeedToRequery = false;

		CleanObject (BaseObject);

		if (X == Mode) {
			Mode = "Details";
		} else {
			Mode = X;
		}

		XmlNodeList Nds = ARDIDoc.GetElementsByTagName ("asset");
		// A reply holding more than one asset element is handled as a list: the parent node goes
		// to CreateTwoD with Multi set, and only the empty panel is shown.
		if (Nds.Count > 1) {
			CreateTwoD (Nds [0].ParentNode, true);
		} else {
			CreateTwoD (Nds [0]);
		}
	}

	/// <summary>
	/// Name, id and description are read from the direct children of Doc, and the last occurrence
	/// of each wins. A non-numeric id makes int.Parse throw. The Prefab clone is parented with
	/// worldPositionStays false, so its local transform is kept relative to BaseObject. The Multi
	/// case stops before ShowInfo, and single assets are filled with marker 0.
	/// </summary>
	private void CreateTwoD(XmlNode Doc, bool Multi=false)
	{
		if (Loader != null) {
			GameObject.Destroy (Loader);
			Loader = null;
		}

		string Name=string.Empty;
		string Description=string.Empty;
		int ID=0;

		if (Doc != null) {
			foreach (XmlNode nd in Doc.ChildNodes) {
				if (nd.Name == "name") {
					Name = nd.InnerText;
				}
				if (nd.Name == "id") {
					ID = int.Parse (nd.InnerText);
				}
				if (nd.Name == "description") {
					Description = nd.InnerText;
				}
			}
		}

		float ytot = 1f;
		GameObject NewProp = Instantiate (Prefab);

		NewProp.transform.SetParent (BaseObject.transform,false);
		NewProp.transform.localPosition = Vector3.zero;
		NewProp.transform.localRotation = Quaternion.identity;
		NewProp.transform.localScale = Vector3.one;

		if (Multi) {
			NewProp.SetActive (true);
			return;
		}

		ShowInfo (NewProp, 0, ID, Name, Description, Doc );
		NewProp.SetActive (true);
	}

	void SetTimer()
	{
	}

	/// <summary>
	/// True while BaseObject has any child, which includes the loading indicator as well as a built
	/// panel.
	/// </summary>
	public bool IsOpen { 
		get {
			if (BaseObject.transform.childCount != 0) {
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Only the text before the first '|' in Value is shown. Every recorded TEXT row with a
	/// matching id gets its Text, FieldName or Value labels rewritten as "Name: value". For
	/// example, pid 7 and Value "Running|x" on a row named "Mode" give "Mode: Running". Rows whose
	/// panel has been destroyed fail the Base != null test, because Unity's equality treats
	/// destroyed objects as null.
	/// </summary>
	private void ApplyPropertyChange(int pid, string Value)
	{
		string[] vals = Value.Split ('|');
		ARDIServer ards = DataCore.GetCore ().GetComponent<ARDIServer> ();

		foreach (PropertyObject po in POb) {
			if (po.ID == pid && po.Type=="TEXT" && po.Base != null) {
				Text[] Txts= po.Base.GetComponentsInChildren<Text>();

				foreach (Text txt in Txts) {
					if (txt.gameObject.name == "Text" || txt.gameObject.name == "FieldName" || txt.gameObject.name == "Value") {
						txt.text = po.Name + ": " + vals [0];
					}
				}
			} 
		}
	}

	/// <summary>
	/// Value has the form "asset&gt;property&gt;value". For example, "42&gt;7&gt;Running", with
	/// ARDIID "42", applies "Running" to property 7 and returns true. A message for another asset,
	/// or with another code, returns false. So does a malformed one (too few fields, or a
	/// non-numeric property id), which is logged first.
	/// </summary>
	private bool IncomingMessage (string Code, string Value)
	{
		try {
			if (Code == "pchange") {
				string[] svals = Value.Split ('>');
				if (svals [0] == ARDIID.ToString()) {
					int pid = int.Parse (svals [1]);
					ApplyPropertyChange (pid, svals [2]);

					return true;
				}
			}
		} catch (System.Exception e){
			Debug.LogError (e.Message + " / " + e.StackTrace);
		}
		return false;
	}

	/// <summary>
	/// The Error clone is created without a parent, so it sits at the scene root rather than under
	/// BaseObject. The tag id is appended to the message, for example "timeout (Tag # 15)".
	/// </summary>
	private void CreateError(string ErrorMessage, string TagID)
	{
		GameObject Err = Error;

		GameObject NewProp = Instantiate (Err);
		NewProp.transform.localPosition = Vector3.zero;
		NewProp.transform.localRotation = Quaternion.identity;
		NewProp.transform.localScale = new Vector3 (1, 1, 1);

		NewProp.SetActive (true);

		ShowError (NewProp, ErrorMessage + " (Tag # "+ TagID + ")");
	}

	/// <summary>
	/// Links a property id, name and type to its instantiated row, so that a later property change
	/// can find the row to update.
	/// </summary>
	private class PropertyObject
	{
		public string Name;
		public string Type;
		public int ID;
		public GameObject Base;

		public PropertyObject(int id, string name, string type, GameObject bas)
		{
			Name = name;
			ID = id;
			Type = type;
			Base = bas;
		}
	}

	private List<PropertyObject> POb=new List<PropertyObject>();

	/// <summary>
	/// Sort key for the static property rows. DETAIL is prefixed with "Y", and FETCHPAGE, URL and
	/// ASSETREF with "Z", so plain types sort alphabetically first, then DETAIL, then the link
	/// types. For example, "TEXT" against "ZURL" puts TEXT first. A missing "type" attribute
	/// throws, so only typed nodes may be passed.
	/// </summary>
	private int CompareXmlNodes(XmlNode A, XmlNode B)
	{
		string AT = A.Attributes["type"].Value;
		string BT = B.Attributes["type"].Value;

		if (AT == "FETCHPAGE") {
			AT = "Z" + AT;
		}
		if (AT == "DETAIL") {
			AT = "Y" + AT;
		}
		if (AT == "URL") {
			AT = "Z" + AT;
		}
		if (AT == "ASSETREF") {
			AT = "Z" + AT;
		}

		if (BT == "FETCHPAGE") {
			BT = "Z" + BT;
		}
		if (BT == "DETAIL") {
			BT = "Y" + BT;
		}
		if (BT == "URL") {
			BT = "Z" + BT;
		}
		if (BT == "ASSETREF") {
			BT = "Z" + BT;
		}

		return AT.CompareTo (BT);
	}

	/// <summary>
	/// Requests an asset by AR tag through the artag query. The signed URL comes from
	/// ARDIServer.Sign, and yield return suspends the coroutine until the download finishes.
	/// </summary>
	private IEnumerator RequestMarker(int ID)
	{
		ARDIServer Srv=null;
		Srv = DataCore.GetCore ().GetComponent<ARDIServer> ();

		string Query = "artag=" + ID.ToString ();

		WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getardetails?" + Query));
		Debug.Log ("Accessing http://" + Srv.WebURL + "/api/getardetails?" + Query);

		yield return www;

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log ("Error - " + www.error);
			CreateError(www.error,ID.ToString());
		} else {
			ARDIDoc = new XmlDocument ();
			try {
				// When parsing fails, the error panel is shown and ARDIDoc keeps no
				// DocumentElement, so the null check that follows ends the coroutine.
				ARDIDoc.LoadXml (www.text);
			} catch {
				Debug.Log ("Response From Server: " + www.text);
				CreateError("The response from the server was garbled or invalid. Please verify that you've connected to an ARDI server",ID.ToString());
			}

			if (ARDIDoc.DocumentElement == null) {
				yield break;
			}

			// The server reports failures as an "error" root element whose "message" child holds
			// the text.
			if (ARDIDoc.DocumentElement.Name == "error") {
				CreateError (ARDIDoc.GetElementsByTagName ("message") [0].InnerText, ID.ToString());
			} else {
				XmlNodeList Nds = ARDIDoc.GetElementsByTagName ("asset");
				if (Nds.Count > 1) {
					CreateTwoD (Nds [0].ParentNode, true);
				} else {
					CreateTwoD (Nds [0]);
				}
			}
		}
	}

	/// <summary>
	/// Requests an asset by id. ARDIID is assigned before the download, so the property-change
	/// handler registered later compares against this id.
	/// </summary>
	private IEnumerator RequestAsset(string ID)
	{
		ARDIServer Srv=null;
		Srv = DataCore.GetCore ().GetComponent<ARDIServer> ();

		string Query = "asset=" + ID;
		ARDIID = ID;

		WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getardetails?" + Query));
		Debug.Log ("Accessing http://" + Srv.WebURL + "/api/getardetails?" + Query);

		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.Log ("Error - " + www.error);
			CreateError(www.error,ID);
		} else {
			Debug.Log(www.text);
			ARDIDoc = new XmlDocument ();
			try {
				ARDIDoc.LoadXml (www.text);
			} catch {
				CreateError("The response from the server was garbled or invalid. Please verify that you've connected to an ARDI server",ID);
			}

			if (ARDIDoc.DocumentElement == null) {
				yield break;
			}

			if (ARDIDoc.DocumentElement.Name == "error") {
				CreateError (ARDIDoc.GetElementsByTagName ("message") [0].InnerText, ID);
			} else {
				XmlNodeList Nds = ARDIDoc.GetElementsByTagName("asset");
				// A reply listing more than one asset builds nothing here, unlike RequestMarker.
				if (Nds.Count>1){
					yield break;
				}

				CreateTwoD (Nds[0]);
			}
		}
	}

	/// <summary>
	/// Searches in two phases. Direct children are checked first, then each child's subtree is
	/// searched in order. A direct child named Name therefore wins over a deeper one; for example,
	/// with children [A, Heading] and another Heading inside A, the direct Heading is returned.
	/// Inactive objects are included. The result is null when nothing matches, and most callers
	/// dereference it at once, so a missing template part throws.
	/// </summary>
	GameObject GetTemplateObject(GameObject Base, string Name)
	{
		for (int i = 0; i < Base.transform.childCount; i++) {
			GameObject GR = Base.transform.GetChild (i).gameObject;
			if (GR.name == Name) {
				return GR;
			}
		}
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            GameObject GR = Base.transform.GetChild(i).gameObject;
            GameObject GRF = GetTemplateObject(GR, Name);
            if (GRF!=null)
            {
                return GRF;
            }
        }
        return null;
	}

	/// <summary>
	/// Returns the inner text of the first direct child element with that name, or an empty string
	/// when there is none.
	/// </summary>
	string GetXml(XmlNode Nd, string Name)
	{
		foreach (XmlNode nd in Nd) {
			if (nd.Name == Name) {
				return nd.InnerText;
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// Returns the first direct child with that name, or null. Callers read .Attributes from the
	/// result, so the child must exist.
	/// </summary>
	XmlNode GetXmlNode (XmlNode Nd, string Name)
	{
		foreach (XmlNode nd in Nd) {
			if (nd.Name == Name) {
				return nd;
			}
		}

		return null;
	}

	/// <summary>
	/// Sets the IconList status flags from the asset document and then refreshes the list. The
	/// Dashboard icon always links to the server's dashboard page for this id, with single sign-on.
	/// Reading a "type" attribute assumes that every child of "properties" is an element, because
	/// Attributes is null for text or comment nodes.
	/// </summary>
	void UpdateIconList(XmlNode Doc, GameObject B, int ARDIID)
	{
		string LocationType = string.Empty;
		IconList Lst = B.GetComponent<IconList> ();
		Lst.ARDIID = ARDIID;
		Lst.InZeroEnergy = false;

		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer> ();

		GameObject Icon3;
		Icon3 = GetTemplateObject (B, "Dashboard");
		URLButton UB_Dshb = Icon3.GetComponent<URLButton> ();
		UB_Dshb.UseSSO = true;
		UB_Dshb.URL = "http://" + Srv.WebURL + "/dashboard/" + ARDIID;

		foreach (XmlNode np in Doc) {
			if (np.Name == "properties") {
				foreach (XmlNode nd in np.ChildNodes) {
					XmlNode inode = nd.Attributes.GetNamedItem ("type");
					if (inode != null) {
						// A LOCATION property gives "POSITION" and a GPS property gives "GPS";
						// when both are present, the later one in document order wins.
						if (inode.Value == "LOCATION") {
							LocationType = "POSITION";
						}
						if (inode.Value == "GPS") {
							LocationType = "GPS";
						}
					}
				}
			}
			if (np.Name == "alerts") {
				foreach (XmlNode nd in np) {
					// Every alert child must carry a "status" attribute; the first one equal to
					// "1" marks the list as in alert.
					if (nd.Attributes["status"].Value == "1") {
						Lst.InAlert = true;
						break;
					}
				}
			}
			if (np.Name == "isolation") {
				string iStat = string.Empty;
				foreach (XmlNode nd in np.ChildNodes) {
					if (nd.Name == "status") {
						iStat = nd.InnerText;
					}
				}

				// The isolation status is compared case-insensitively, so "Isolated" counts as
				// well. A missing status child leaves it empty, and then neither flag is set.
				if (iStat.ToLower () == "isolated") {
					Lst.Isolated = true;
				}

				if (iStat.ToLower () == "unknown") {
					Lst.UnknownIsolation = true;
				}
			}
			// The upstream alert test is case-sensitive ("yes" only), while the zero-energy test
			// below ignores case.
			if (np.Name == "upstreamalerts" && np.InnerText == "yes") {
				Lst.InUSAlert = true;
			}
			if (np.Name == "zeroenergy") {
				string uteStat = string.Empty;
				uteStat = np.InnerText;
				if (uteStat.ToLower () == "yes") {
					Lst.InZeroEnergy = true;
				}
			}
		}

		GameObject Icon = GetTemplateObject (B, "Map");
		// When no location property exists, the Map icon is hidden and the Bright icon moves up 44
		// units into its slot.
		if (LocationType == string.Empty) {
			Icon.SetActive (false);
			Icon = GetTemplateObject (B, "Bright");
			RectTransform IconRect = Icon.GetComponent<RectTransform> ();
			IconRect.anchoredPosition += new Vector2 (0, 44f);
		}

		// Server settings can only turn isolation and zero-energy display off here. A server whose
		// settings carry no "version" key never shows zero energy.
		if (Srv.Settings.ContainsKey ("isolation") && Srv.Settings ["isolation"] == "disabled") {
			Lst.ShowIsolation = false;
		}

		if (Srv.Settings.ContainsKey ("zeroenergy") && Srv.Settings ["zeroenergy"] == "disabled") {
			Lst.ShowZeroEnergy = false;
		}

		if (!Srv.Settings.ContainsKey ("version")) {
			Lst.ShowZeroEnergy = false;
		}

		Lst.Refresh ();
	}

	/// <summary>
	/// Moves the text after the last " - " to the front. For example, "Pump 1 - Temperature"
	/// becomes "Temperature Pump 1". A string without the separator is returned unchanged.
	/// </summary>
	string CleanPropName(string s)
	{
		int I = s.LastIndexOf (" - ");
		if (I != -1) {
			return s.Substring (I + 3) + " " + s.Substring (0, I);
		}
		return s;
	}

	/// <summary>
	/// Fills the Heading, Location and Description texts of Base. Each property with attributes
	/// must have a "name" attribute, otherwise Value on the null item throws. The tag is the "text"
	/// child of a TAG-typed property, or of one labelled "Equipment Tag".
	/// </summary>
	void ShowIdentity(GameObject Base, int ID, string Name, string Desc, XmlNode Doc)
	{
		GameObject ref_obj = GetTemplateObject (Base, "Heading");
		Text dt = ref_obj.GetComponent<Text> ();
		dt.text = Name;

		string Location = string.Empty;
		string Tag = string.Empty;

		foreach (XmlNode nd in Doc.ChildNodes) {
			if (nd.Name == "properties") {
				foreach (XmlNode item in nd.ChildNodes) {
					if (item.Attributes != null) {
						string LabelName = item.Attributes.GetNamedItem ("name").Value;
						XmlNode AttributeType = item.Attributes.GetNamedItem ("type");

						if (AttributeType != null) {
							if (AttributeType.Value == "TAG" || LabelName == "Equipment Tag") {
								Tag = GetXml (item, "text");
							}
						}
					}
				}
			}

			if (nd.Name == "fullname") {
				Location = nd.InnerText;
				// The location is the full name with the asset's own name cut from the end. For
				// example, "Site A Pump 1" minus "Pump 1" gives "Site A". A full name shorter than
				// Name makes Substring throw.
				Location = Location.Substring (0, Location.Length - Name.Length).Trim ();
			}
		}

		// With a tag, the description becomes "tag - description", or the tag followed by a
		// no-description line. With neither, a fixed placeholder is used.
		if (Tag != string.Empty) {
			if (Desc != string.Empty) {
				Desc = Tag + " - " + Desc;
			} else {
				Desc = Tag + "\r\n\r\nNo Description Available";
			}
		}

		if (Desc == string.Empty) {
			Desc = "No Description Available";
		}

		ref_obj = GetTemplateObject (Base, "Location");
		dt = ref_obj.GetComponent<Text> ();
		dt.text = Location;

		if (Desc != string.Empty) {
			ref_obj = GetTemplateObject (Base, "Description");
			dt = ref_obj.GetComponent<Text> ();
			dt.text = Desc;
		}
	}

	/// <summary>
	/// Two known server messages are swapped for user-facing explanations by exact match. The
	/// target text is the second child of Base's first child, and a prefab without that layout
	/// makes GetChild throw.
	/// </summary>
	void ShowError(GameObject Base, string Msg)
	{
		Debug.LogError ("ARDI Request Error Message: '" + Msg + "'");
		if (Msg == "404 Not Found") {
			Msg = "Your server did not respond correctly to the ARDI request. Please ensure your connection settings are correct.";
		}

		if (Msg.Equals("Invalid Authentication Code")) {
			Msg="This ARDI server requires a username and password - you can not access this data without valid credentials.";
		}

		Transform td = Base.transform.GetChild (0).GetChild (1);
		
		GameObject oError = td.gameObject;
		Text dt = oError.GetComponent<Text> ();
		dt.text=Msg;
	}

	/// <summary>
	/// Menu layout: the heading, a list of media links and the location line. Icon flags come from
	/// UpdateIconList. The Description object is destroyed to free its space, and rows are stacked
	/// 35 units apart inside Details, starting at -5.
	/// </summary>
	void ShowMenu(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
	{
		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer> ();

		UpdateIconList (Doc, B, ID);

		Transform td = GetTemplateObject(B, "Heading").transform;
		Text dt = td.gameObject.GetComponent<Text> ();
		dt.text=Name;

		Dictionary<string, GameObject> Templts = new Dictionary<string, GameObject>();

		// Template lookup keyed by upper-cased child name; the same table is built again in
		// ShowRels and ShowInfo.
		for (int i = 0; i < Templates.transform.childCount; i++) {
			GameObject T = Templates.transform.GetChild (i).gameObject;
			Templts.Add (T.name.ToUpper (), T);
		}

		float rh = -5f;

		GameObject od = GetTemplateObject (B, "Description");
		Destroy (od);

		GameObject dp = GetTemplateObject (B, "Details");
		GameObject dl = GetTemplateObject (B, "Lock");
		
		bool Found = false;
		
		foreach (XmlNode MediaObject in Doc.ChildNodes) {
			if (MediaObject.Name == "media") {
				foreach (XmlNode URLNode in MediaObject.ChildNodes) {
					Found = true;
					// Each child of a "media" element becomes one URL row. A missing "URL"
					// template throws KeyNotFoundException.
					GameObject Prop = Instantiate (Templts ["URL"]);
					Prop.transform.SetParent (dp.transform);
					Prop.transform.localRotation = Quaternion.identity;
					Prop.transform.localScale = new Vector3 (1, 1, 1);
					Prop.transform.localPosition = new Vector3 (0, rh, 0);
					Prop.name = "MediaItem";

					GameObject B2 = GetTemplateObject (Prop, "URLButton");
					GameObject FN = GetTemplateObject (Prop, "FieldName");

					URLButton UB = B2.GetComponent<URLButton> ();

					string URL = URLNode.InnerText;

					//Determine if it's an ARDI URL or an absolute URL

						bool UseSSO = false;
						string TestURL = URLNode.InnerText;
						// A link containing "/s/" is trimmed to the part from the first '/' after
						// that segment. For example, "/s/abc/media/x.pdf" becomes "/media/x.pdf".
						int IKH = TestURL.IndexOf ("/s/");
						if (IKH != -1) {
							IKH = TestURL.IndexOf ('/', IKH + 3);
						}
						if (IKH != -1) {
							TestURL = TestURL.Substring (IKH);
						}

						IKH = TestURL.IndexOf ("http");
						if (IKH != -1) {
							URL = TestURL;
						} else {
							URL = "http://" + Srv.WebURL + TestURL;
							if (URL.IndexOf (Srv.WebURL) > -1) {
								UseSSO = true;
							}
						}

					UB.URL = URL;
					UB.UseSSO = UseSSO;
					dt = FN.GetComponent<Text> ();
					// Every media child needs a "name" attribute for its label. Both the button
					// and the label carry the same link.
					dt.text = URLNode.Attributes["name"].Value;
					UB = FN.GetComponent<URLButton> ();
					UB.URL = URL;
					UB.UseSSO = UseSSO;
					Prop.SetActive (true);

					
					rh -= 35f;
				}
			}
		}
		
		// With no media entries, one TEXT row reading "No Media Available" takes the first slot,
		// so the panel is never empty.
		if (Found == false) {
			GameObject Prop = Instantiate (Templts ["TEXT"]);
			Prop.transform.SetParent (dp.transform);
			Prop.transform.localRotation = Quaternion.identity;
			Prop.transform.localScale = new Vector3 (1, 1, 1);
			Prop.transform.localPosition = new Vector3 (0, rh, 0);
			Prop.name = "MediaItem";

			GameObject FN = GetTemplateObject (Prop, "FieldName");
			dt = FN.GetComponent<Text> ();
			dt.text = "No Media Available";
			Prop.SetActive (true);

			rh -= 35f;
		}

		string Location = string.Empty;
		foreach (XmlNode nd in Doc.ChildNodes) {
			if (nd.Name == "fullname") {
				Location = nd.InnerText;
				break;
			}
		}
		
		// Without a "fullname" element, Location stays empty and Substring throws unless Name is
		// empty too.
		Location = Location.Substring (0, Location.Length - Name.Length).Trim ();

		Text fullnameText = GetTemplateObject(B, "FullName").GetComponent<Text>();
		fullnameText.text = Location;
		RectTransform rt = fullnameText.gameObject.transform.GetComponent<RectTransform>();


		// The height of the FullName rect moves ScrollRegion down by that height minus 20. For
		// example, a height of 60 shifts it 40 units, so a wrapped full name does not cover the
		// rows.
		float AdderHead = rt.rect.height;
		rh -= 75f;

		GameObject OBJP = GetTemplateObject (B, "Panel");
		float MinusRH = rh;
		// rh is negative and grows with the content; its size is clamped to 150..350. For example,
		// two media rows give rh = -5 - 35 - 35 = -75, then -150 after the margin below, so the
		// panel height is 150. The clamp follows the margin because rh drops by 75 first.
		if (Mathf.Abs (MinusRH) > 350f) {
			MinusRH = -350f;
		}
		if (Mathf.Abs (MinusRH) < 150f) {
			MinusRH = -150f;
		}

		RectTransform rct = OBJP.GetComponent<RectTransform> ();
		rct.sizeDelta = new Vector2 (350f, -MinusRH);

		OBJP = GetTemplateObject (B, "ScrollRegion");
		OBJP.transform.localPosition += new Vector3 (0, -(AdderHead - 20), 0f);
		rct = OBJP.GetComponent<RectTransform> ();
		rct.offsetMin = new Vector2 (0,0);

		OBJP = GetTemplateObject (B, "Details");
		rct = OBJP.GetComponent<RectTransform> ();
		// With rh at -150, the Details size becomes (-350, 75).
		rct.sizeDelta = new Vector2 (-350f, -rh-75f);
	}

	/// <summary>
	/// Relationship layout: one section header for each relationship group, then its upstream
	/// items, then its downstream items. Items need "direction", "id" and "name" attributes; a
	/// non-numeric id gives the search button -1.
	/// </summary>
	void ShowRels(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
	{
		UpdateIconList (Doc, B, ID);

		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer> ();

		Transform td = GetTemplateObject(B, "Heading").transform;
		Text dt = td.gameObject.GetComponent<Text> ();
		dt.text=Name;

		Dictionary<string, GameObject> Templts = new Dictionary<string, GameObject>();
		
		for (int i = 0; i < Templates.transform.childCount; i++) {
			GameObject T = Templates.transform.GetChild (i).gameObject;
			Templts.Add (T.name.ToUpper (), T);
		}

		float rh = -5f;
		
		GameObject od = GetTemplateObject (B, "Description");
		Destroy (od);
		
		GameObject dp = GetTemplateObject (B, "Details");
		string Location = string.Empty;

		// The full name is read from the same loop that finds relationships; the last "fullname"
		// element wins.
		foreach (XmlNode SomeRels in Doc) {
			if (SomeRels.Name == "fullname") {
				Location=SomeRels.InnerText;
			}
			if (SomeRels.Name == "relationships") {
				foreach (XmlNode RelSection in SomeRels.ChildNodes) {
					GameObject SectionHeader=GameObject.Instantiate(Templts ["SECTION"]);
					SectionHeader.transform.SetParent(dp.transform);
					SectionHeader.transform.localRotation = Quaternion.identity;
					SectionHeader.transform.localScale = new Vector3 (1, 1, 1);
					SectionHeader.transform.localPosition = new Vector3 (-10, rh-5, 0);
					SectionHeader.name = RelSection.Attributes["name"].Value;
					SectionHeader.SetActive(true);

					string sheadname=RelSection.Attributes["name"].Value;
					GetTemplateObject(SectionHeader,"Text").GetComponent<Text>().text=sheadname;

					rh -= 35f;

					// The loop runs exactly twice, upstream items on the first pass and downstream
					// items on the second. For a group [down A, up B, down C], the order is B, A,
					// C. Items with any other direction are never shown.
					bool Switcher=true;

					while (true) {
						foreach (XmlNode RelItem in RelSection.ChildNodes) {
							string direction=RelItem.Attributes["direction"].Value;

							if (Switcher && direction!="upstream") {
								continue;
							}
							if (!Switcher && direction!="downstream") {
								continue;
							}

							GameObject NewProp=GameObject.Instantiate(Templts ["RELATIONSHIP"]);
							NewProp.transform.SetParent(dp.transform);
							NewProp.transform.localRotation = Quaternion.identity;
							NewProp.transform.localScale = new Vector3 (1, 1, 1);
							NewProp.transform.localPosition = new Vector3 (0, rh, 0);
							NewProp.SetActive(true);

							GameObject Btn=GetTemplateObject(NewProp,"Button");
							string id=RelItem.Attributes["id"].Value;
							int IntID = -1;
							try{IntID = int.Parse (id);}catch{};
							Btn.GetComponent<SearchRelatedAsset>().ARDIID=IntID;

							string AssetName=RelItem.Attributes["name"].Value;

							// Upstream rows read "This is " plus the group's "upname", and
							// downstream rows read "This " plus its "downname", so both attributes
							// must be present on the group.
							if (direction=="upstream") {
								sheadname="This is " + RelSection.Attributes["upname"].Value;
							} else {
								sheadname="This " + RelSection.Attributes["downname"].Value;
							}

							GetTemplateObject(NewProp,"RelDesc").GetComponent<Text>().text=sheadname;
							GetTemplateObject(NewProp,"RelTo").GetComponent<Text>().text=AssetName;

							RectTransform rtg = NewProp.GetComponent<RectTransform> ();

							// Each row advances the offset by its own height from sizeDelta.y, not
							// by a fixed step.
							rh -= rtg.sizeDelta.y;
						}

						if (Switcher) {
							Switcher = false;
						} else {
							break;
						}
					}
				}
			}
		}

		Location = Location.Substring (0, Location.Length - Name.Length).Trim ();

		Text fullnameText = GetTemplateObject(B, "FullName").GetComponent<Text>();
		fullnameText.text = Location;
		RectTransform rt = fullnameText.gameObject.transform.GetComponent<RectTransform>();
		
		
		float AdderHead = rt.rect.height;
		rh -= 75f;
		
		GameObject OBJP = GetTemplateObject (B, "Panel");
		float MinusRH = rh;
		if (Mathf.Abs (MinusRH) > 350f) {
			MinusRH = -350f;
		}
		if (Mathf.Abs (MinusRH) < 150f) {
			MinusRH = -150f;
		}
		
		RectTransform rct = OBJP.GetComponent<RectTransform> ();
		rct.sizeDelta = new Vector2 (350f, -MinusRH);
		
		OBJP = GetTemplateObject (B, "ScrollRegion");
		OBJP.transform.localPosition += new Vector3 (0, -(AdderHead - 20), 0f);
		rct = OBJP.GetComponent<RectTransform> ();
		rct.offsetMin = new Vector2 (0,0);
		
		OBJP = GetTemplateObject (B, "Details");
		rct = OBJP.GetComponent<RectTransform> ();
		rct.sizeDelta = new Vector2 (-350f, -rh-75f);
	}

	/// <summary>
	/// Record of objects destroyed together in OnDestroy, after they are unregistered from
	/// AR2DCanvas.
	/// </summary>
	class OffsetTrackItem
	{
		public GameObject Obj;
		public GameObject Parent;
		public GameObject Proxy;
		public Vector3 Offset;
	}

	List<OffsetTrackItem> OffsetTracking=new List<OffsetTrackItem>();

	/// <summary>
	/// Sort key for live data rows: group name first, then classification in enum order (local,
	/// references, secondary, other), then numeric source id, then type string, then property name.
	/// For example, in the same group, a local point sorts before a reference point whatever its
	/// source.
	/// </summary>
	private class MeasurementPoint : System.IComparable<MeasurementPoint>
	{
		public string Name;
		public int Source;
		public XmlNode Nd;
		public string Group;

		public enum Classification {local, references, secondary, other};

		public Classification Cls;

		/// <summary>
		/// "local", "overridden" and "template" all count as local; unknown classes sort last as
		/// other.
		/// </summary>
		public void Classify(string S)
		{
			switch (S) {
			case "local":
			case "overridden":
				Cls=Classification.local;
				break;
			case "template":
				Cls=Classification.local;
				break;
			case "reference":
				Cls=Classification.references;
				break;
			case "secondary":
				Cls=Classification.secondary;
				break;
			default:
				Cls=Classification.other;
				break;
			}
		}

		public int CompareTo(MeasurementPoint other)
		{
			int c;
			c=Group.CompareTo(other.Group);
			if (c != 0) {
				return c;
			}

			c = Cls.CompareTo (other.Cls);
			if (c != 0) {
				return c;
			}

			c = Source.CompareTo (other.Source);
			if (c != 0) {
				return c;
			}

			c = Nd.Attributes["type"].Value.CompareTo (other.Nd.Attributes["type"].Value);
			if (c != 0) {
				return c;
			}
			return Name.CompareTo (other.Name);
		}
	}
	
	/// <summary>
	/// Full property view. The layout is chosen by Mode first, so only this path registers the
	/// property-change handler. Each build rebinds VariableNames and DontAnimate from scratch. Rows
	/// go into Details at decreasing y offsets, and each one is added to the UIVerticalManager,
	/// which is initialised at the end.
	/// </summary>
	void ShowInfo(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
	{
		if (Mode == "menu") {
			ShowMenu (B, Marker, ID, Name, Desc, Doc);
			return;
		}
		if (Mode == "relationships") {
			ShowRels (B, Marker, ID, Name, Desc, Doc);
			return;
		}

		DynamicServerSource ds = DataCore.GetCore().GetComponent<DynamicServerSource> ();
		ds.RegisterOOBHandler (new DynamicServerSource.OOBHandlerFunction(this.IncomingMessage));

		UIVerticalManager vm = B.GetComponent<UIVerticalManager> ();

		Transform td = GetTemplateObject(B, "Heading").transform;
		Text dt = td.gameObject.GetComponent<Text> ();
		dt.text=Name;

		IconList Lst = B.GetComponent<IconList> ();
		Lst.ARDIID = ID;

		XmlNode nProps = null;
		XmlNode nSecd = null;
		XmlNode nAlert = null;

		string ivl = null;
		string evl = null;

		string Location = string.Empty;
		string Tag = string.Empty;

		int ctProps = 0;
		int ctSecd = 0;

		// Cleared here so that only this build's bindings are pushed to DynamicServerSource below.
		VariableNames.Clear ();

		DontAnimate.Clear ();

		Dictionary<string, GameObject> Templts = new Dictionary<string, GameObject>();

		for (int i = 0; i < Templates.transform.childCount; i++) {
			GameObject T = Templates.transform.GetChild (i).gameObject;
			Templts.Add (T.name.ToUpper (), T);
		}

		// The first pass counts displayable properties. ctProps counts types that have a template,
		// and ctSecd counts live data types, so one MEASUREMENT can add to both. The totals are
		// only tested against zero.
		foreach (XmlNode np in Doc.ChildNodes) {
			if (np.Name == "properties") {
				nProps = np;
				foreach (XmlNode nd in np.ChildNodes) {
					if (nd.Attributes != null) {

						// A property without a "name" attribute throws inside this try and is
						// skipped without being counted.
						try {
							string LabelName = nd.Attributes.GetNamedItem ("name").Value;
							XmlNode AttributeType = nd.Attributes.GetNamedItem ("type");
							if (AttributeType != null) {
								if (Templts.ContainsKey (AttributeType.Value)) {
									ctProps++;
								}

								if (AttributeType.Value == "MEASUREMENT") {
									ctSecd++;
								}

								if (AttributeType.Value == "STATE") {
									ctSecd++;
								}

								if (AttributeType.Value == "TAG" || LabelName == "Equipment Tag") {
									Tag = GetXml (nd, "text");
								}

								if (AttributeType.Value == "STATUS") {
									ctSecd++;
								}

								if (AttributeType.Value == "ENUM") {
									ctSecd++;
								}

								if (AttributeType.Value == "URL") {
									ctSecd++;
								}

								if (AttributeType.Value == "ASSETREF") {
									ctSecd++;
								}
							}
						} catch {
						}
					}
				}
			}
			if (np.Name == "alerts") {
				nAlert = np;
			}
			if (np.Name == "fullname") {
				Location = np.InnerText;
			}
			if (np.Name == "description") {
				Desc = np.InnerText;
			}
			if (np.Name == "isolation") {
				foreach (XmlNode nd in np.ChildNodes) {
					if (nd.Name == "status") {
						ivl = nd.InnerText;
					}
				}

				// An isolation element needs a "status" child, otherwise ivl is still null and
				// ToLower throws.
				if (ivl.ToLower () == "isolated") {
					Lst.Isolated = true;
				}

				if (ivl.ToLower () == "unknown") {
					Lst.UnknownIsolation = true;
				}
			}
			if (np.Name == "upstreamalerts" && np.InnerText == "yes") {
				Lst.InUSAlert = true;
			}
			if (np.Name == "zeroenergy") {
				evl = np.InnerText;
				if (evl.ToLower () == "yes") {
					Lst.InZeroEnergy = true;
				}
			}
		}

		ctProps += ctSecd;

		// Same trimming rule as ShowIdentity: the full name minus the trailing asset name. A
		// document without "fullname" throws here.
		Location = Location.Substring (0, Location.Length - Name.Length).Trim ();

		Text fullnameText = GetTemplateObject(B, "FullName").GetComponent<Text>();
		fullnameText.text = Location;
		RectTransform rt = fullnameText.gameObject.transform.GetComponent<RectTransform>();


		float AdderHead = rt.rect.height;
		int refct = 0;
		// Secondaries that have a template also make ctProps non-zero, so an asset with only
		// secondaries still takes the property branch.
		foreach (XmlNode np in Doc.ChildNodes) {
			if (np.Name == "secondaries") {
				nSecd = np;
				foreach (XmlNode nd in np.ChildNodes) {
					if (nd.Attributes != null) {
						XmlNode AttributeType = nd.Attributes.GetNamedItem ("type");
						if (AttributeType != null) {
							if (Templts.ContainsKey (AttributeType.Value)) {
								ctProps++;
							}

							if (AttributeType.Value == "MEASUREMENT") {
								refct++;
							}

							if (AttributeType.Value == "STATUS") {
								refct++;
							} 
							
							if (AttributeType.Value == "ENUM") {
								refct++;
							}
						}
					}
				}
			}
		}

		// The panel is named after the asset, and every binding path below is formed as
		// "panelName.variableName", so this must come before the response components are set up.
		B.name = Name;

		DynamicDataUser DDU;

		GameObject butt_lock = GetTemplateObject (B, "Lock");

		float rh = -12f;

		GameObject od = GetTemplateObject (B, "Details");

		ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer> ();

		// With nothing to display, an asset that has a downstream item in its "Location"
		// relationship group switches to the relationship layout. This is what shows a site's
		// children. Otherwise only the description text is shown.
		if (ctProps == 0) {
			foreach (XmlNode check in Doc) {
				if (check.Name == "relationships") {
					foreach (XmlNode RelSect in check.ChildNodes) {
						if (RelSect.Attributes["name"].Value == "Location") {
							foreach (XmlNode RelItem in RelSect.ChildNodes) {
								if (RelItem.Attributes["direction"].Value == "downstream") {
									ShowRels (B, Marker, ID, Name, Desc, Doc);
									return;
								}
							}
						}
					}
				}
			}

			GameObject od2 = GetTemplateObject (B, "Description");
			dt = od2.gameObject.GetComponent<Text> ();
			dt.text = Desc;
		} else {
			GameObject od2 = GetTemplateObject (B, "Description");
			Destroy (od2);
			
			// The tag row sits 5 units above the running offset, and the offset then drops by the
			// row's rect height.
			if (Tag != string.Empty) {
				GameObject Prop2=Instantiate (Templts ["TAG"]);
				Prop2.transform.SetParent (od.transform);
				Prop2.transform.localRotation = Quaternion.identity;
				Prop2.transform.localScale = new Vector3 (1, 1, 1);
				Prop2.transform.localPosition = new Vector3 (0, rh+5, 0);
				Prop2.SetActive (true);
				
				GameObject FN2=GetTemplateObject(Prop2,"FieldName");
				Text dt2=FN2.GetComponent<Text>();
				dt2.text=Tag;

				rh -= Prop2.GetComponent<RectTransform> ().rect.height;
			}

			// 35 units are reserved under the tag for an alert header. HasAlert has just been set
			// false, so the else branch below runs and gives those 35 units back.
			float SavedRH = rh;
			rh += -35f;

			bool HasAlert = false;
			// Isolation display is turned on for every build and then turned off again when the
			// server settings disable it.
			Lst.ShowIsolation = true;

			if (Srv.Settings.ContainsKey ("isolation") && Srv.Settings ["isolation"] == "disabled") {
				Lst.ShowIsolation = false;
			}
			

			if (Srv.Settings.ContainsKey ("zeroenergy") && Srv.Settings ["zeroenergy"] == "disabled") {
				Lst.ShowZeroEnergy = false;
			}

			if (!Srv.Settings.ContainsKey ("version")) {
				Lst.ShowZeroEnergy = false;
			}

			if (HasAlert) {
				GameObject AlertHeader=GameObject.Instantiate(Templts ["SECTION"]);
				AlertHeader.transform.SetParent(od.transform);
				AlertHeader.transform.localRotation = Quaternion.identity;
				AlertHeader.transform.localScale = new Vector3 (1, 1, 1);
				AlertHeader.transform.localPosition = new Vector3 (-10, SavedRH, 0);
				AlertHeader.name = "Alert Heading";
				AlertHeader.SetActive(true);
				GetTemplateObject(AlertHeader,"Text").GetComponent<Text>().text="Important Info";
			} else {
				rh += 35f;
			}

			List<MeasurementPoint> RawPoints = new List<MeasurementPoint> ();

			XmlNode PropsNode = nProps;

			// Collects the live data rows (MEASUREMENT, STATUS, STATE, ENUM, LOOKUP) that have
			// templates. Each needs "name", "source" and "class" attributes; a missing one or a
			// non-numeric source throws out of ShowInfo.
			foreach (XmlNode nd in PropsNode.ChildNodes) {
				if (nd.Attributes == null) {
					continue;
				}

				XmlNode TypeAttribute = nd.Attributes.GetNamedItem ("type");
				
				if (TypeAttribute==null) continue;
				
				string prgx = string.Empty;
				
				XmlNode prg=nd.Attributes.GetNamedItem ("group");
				if (prg!=null) {
					prgx=prg.Value;
				}

					string st = TypeAttribute.Value;

					if (TypeAttribute != null && Templts.ContainsKey (st)) {
						if (TypeAttribute.Value == "TAG") {
							continue;
						}

						if (TypeAttribute.Value == "MEASUREMENT" || TypeAttribute.Value == "STATUS" || TypeAttribute.Value == "STATE" || TypeAttribute.Value == "ENUM" || TypeAttribute.Value == "LOOKUP") {
							MeasurementPoint MP=new MeasurementPoint();
							MP.Nd=nd;
							MP.Name=nd.Attributes["name"].Value;
							MP.Source=int.Parse(nd.Attributes["source"].Value);
							MP.Group=prgx;
							MP.Classify(nd.Attributes["class"].Value);
							// Local points take the asset's own id as their source, so they sort
							// together ahead of other sources in the same group.
							if (MP.Cls==MeasurementPoint.Classification.local) {
								MP.Source=ID;
							}
							RawPoints.Add(MP);
							continue;
						}
					}
			}

			RawPoints.Sort (); 

			// fnd makes sure that only one DynamicDataUser is added, at the first binding. lsp
			// holds the current group, and it starts empty, so points with no group get no
			// collapsible header. ssp stays "local" through the row loop, so source headers use
			// the SECTION template.
			bool fnd = true;
			string lsp=string.Empty;
			string ssp="local";

			string PrevHeadingText = string.Empty;

			CollapsibleSet Grp = null;

			// The document must contain an "alerts" element, because nAlert is dereferenced
			// without a check.
			if (nAlert.ChildNodes.Count > 0) {
				GameObject SectionHeader=GameObject.Instantiate(Templts ["COLLAPSESECTION"]);
				SectionHeader.transform.SetParent(od.transform);
				SectionHeader.transform.localRotation = Quaternion.identity;
				SectionHeader.transform.localScale = new Vector3 (1, 1, 1);
				SectionHeader.transform.localPosition = new Vector3 (-10, rh, 0);
				SectionHeader.name = "Alert Sep.";
				vm.AddElement (SectionHeader);
				SectionHeader.SetActive(true);
				SectionHeader.GetComponentInChildren<Text>().text="Alerts";
				Grp = SectionHeader.GetComponent<CollapsibleSet> ();
				Grp.Manager=vm;

				string sheadname="Alerts";
				GetTemplateObject(SectionHeader,"Text").GetComponent<Text>().text=sheadname;

				rh -= 35f;
				foreach (XmlNode nda in nAlert) {
					GameObject Alert=GameObject.Instantiate(Templts ["ALERT"]);
					Alert.transform.SetParent(od.transform);
					Alert.transform.localRotation = Quaternion.identity;
					Alert.transform.localScale = new Vector3 (1, 1, 1);
					Alert.transform.localPosition = new Vector3 (0, rh, 0);
					Alert.name = "Alert " + nda.Attributes["id"].Value;
					vm.AddElement(Alert);
					Grp.AddChild(Alert);
					
					string qd=string.Empty;
					// Alerts raised on another asset are keyed by that asset's id and get a
					// "-asset" suffix on the variable name. For example, alert 9 from asset 55
					// named "High Temp" binds "High Temp-55" under key "55:-1:9". On asset 42
					// without an asset attribute, it binds "High Temp" under "42:-1:9".
					string UnderID=ID.ToString();

					XmlNode iode=nda.Attributes.GetNamedItem ("asset");
					if (iode!=null) {
						UnderID=iode.Value;
						qd=qd + "-" + iode.Value;
					}

					// Only alerts with a status other than "0" are activated here; a "0" alert
					// keeps the active state of its template clone.
					if (nda.Attributes["status"].Value != "0") {
						Alert.SetActive(true);
					}

					GameObject FN2=GetTemplateObject(Alert,"FieldName");
					Text dt2=FN2.GetComponent<Text>();
					dt2.text=CleanPropName(nda.Attributes["name"].Value);

					GameObject OGs =GetTemplateObject(Alert,"Origin");

					if (iode!=null) {
						// An alert from another asset must also carry "assetern"; when that is
						// empty, "assetname" is shown instead. The smaller fixed font makes room
						// for the origin line.
						string lsd = nda.Attributes["assetern"].Value;
						if (lsd == string.Empty) {
							lsd=nda.Attributes["assetname"].Value;
						}

						OGs.GetComponent<Text>().text = lsd;

						dt2.resizeTextForBestFit = false;
						dt2.fontSize = 18;
						dt2.alignment = TextAnchor.UpperLeft;
					} else {
						OGs.SetActive(false);
					}

					Srv = DataCore.GetCore ().GetComponent<ARDIServer> ();
					FN2=GetTemplateObject(Alert,"URLButton");
					URLButton UB=FN2.GetComponent<URLButton>();
					UB.URL="http://" + Srv.WebURL + "/alert/" + nda.Attributes["id"].Value;
					UB.UseSSO=true;

					if (fnd) {
						DDU = B.AddComponent<DynamicDataUser> ();
						fnd = false;
					}

					SharedVariable Var = B.AddComponent<SharedVariable> ();
					Var.Name = nda.Attributes["name"].Value+qd;
					Var.Value = "0";
					Var.Format = "{0}";
					Var.Minimum = 0;
					Var.Maximum = 1;

					Lst.AddAlarmProperty (Var);

					string qff = UnderID + ":-1:" + nda.Attributes["id"].Value;

					// A duplicate key makes Add throw, and the exception is swallowed, so the
					// first alert with that key keeps the feed binding.
					try {
						VariableNames.Add (qff, Var);
					} catch {
					}
					
					// Status "1" is shown as active, and "^" as active and unknown. Both set the
					// variable to "1", which drives the Active animator flag through
					// BooleanAnimationResponse.
					if (nda.Attributes["status"].Value == "1") {
						Alert.GetComponent<Animator>().SetBool("Active",true);
						Alert.GetComponent<Animator>().SetBool("Unknown",false);
						Var.Value = "1";
					}

					if (nda.Attributes["status"].Value == "^") {
						Alert.GetComponent<Animator>().SetBool("Unknown",true);
						Alert.GetComponent<Animator>().SetBool("Active",true);
						Var.Value = "1";
					}
					
					BooleanAnimationResponse BAER = Alert.AddComponent<BooleanAnimationResponse> ();
					BAER.PropertyName = B.name + "." + Var.Name;
					BAER.BooleanName="Active";
					
					UIVerticalPriorityResponse Res = Alert.AddComponent<UIVerticalPriorityResponse> ();
					Res.PropertyName = B.name + "." + Var.Name;
					Res.Manager = vm;

					rh -= Alert.GetComponent<RectTransform> ().rect.height + 5f;

					HasAlert = true;
				}
			}

			// Cleared so that measurement rows do not fall into the alert group. Until a group
			// header is created, rows are activated directly.
			Grp = null;

			foreach (MeasurementPoint ms in RawPoints) {
				XmlNode MeasurementNode = ms.Nd;
				XmlNode TypeAttribute=MeasurementNode.Attributes.GetNamedItem ("type");
				string cl=MeasurementNode.Attributes["class"].Value;
				if (cl=="overridden") {
					cl="local";
				}

				// Template points are shown under the asset's own id, so they share the "Measured
				// Here" heading with local points.
				string cll = MeasurementNode.Attributes["class"].Value;
				string sid = MeasurementNode.Attributes["source"].Value;
				if (cll == "template") {
					sid = ID.ToString();
				}
				
				// A change of group starts a new collapsible header titled with the group name.
				// The source heading is reset so that a source subheading always follows.
				if (ms.Group!=lsp) {
					lsp=ms.Group;
					
					GameObject SectionHeader=GameObject.Instantiate(Templts ["COLLAPSESECTION"]);
					SectionHeader.transform.SetParent(od.transform);
					SectionHeader.transform.localRotation = Quaternion.identity;
					SectionHeader.transform.localScale = new Vector3 (1, 1, 1);
					SectionHeader.transform.localPosition = new Vector3 (-10, rh, 0);
					SectionHeader.name = MeasurementNode.Attributes["name"].Value;
					vm.AddElement (SectionHeader);
					SectionHeader.SetActive(true);
					SectionHeader.GetComponentInChildren<Text>().text="Additional Properties";
					Grp = SectionHeader.GetComponent<CollapsibleSet> ();
					Grp.Manager=vm;

					string sheadname=ms.Group;
					GetTemplateObject(SectionHeader,"Text").GetComponent<Text>().text=sheadname;
					
					rh -= 35f;
					
					PrevHeadingText=string.Empty;
				}
				
				// A source subheading is added whenever the source changes. Because the points are
				// sorted, each source appears once within a group and class.
				if (sid != PrevHeadingText) {
					PrevHeadingText=sid;

					GameObject SectionHeader=null;

					if (ssp=="local") {
						SectionHeader=GameObject.Instantiate(Templts ["SECTION"]);
					} else {
						SectionHeader=GameObject.Instantiate(Templts ["REFERENCESECTION"]);
					}

					SectionHeader.transform.SetParent(od.transform);
					SectionHeader.transform.localRotation = Quaternion.identity;
					SectionHeader.transform.localScale = new Vector3 (1, 1, 1);
					SectionHeader.transform.localPosition = new Vector3 (-10, rh, 0);
					SectionHeader.name = MeasurementNode.Attributes["name"].Value;

					vm.AddElement(SectionHeader);

					// Inside a group, the collapsible set controls the header's visibility, so it
					// is activated directly only when no group exists.
					if (Grp!=null) {
						Grp.AddChild(SectionHeader);
					} else {
						SectionHeader.SetActive(true);
					}

					string sheadname = string.Empty;

					// The heading is "Measured Here" only for local points whose source is this
					// asset; any other source shows "From" plus its "sourcename" attribute. A
					// non-numeric source makes int.Parse throw.
					if (ms.Cls==MeasurementPoint.Classification.local) {
						if (int.Parse(sid)==ID) {
							sheadname="Measured Here";
						} else {
							sheadname="From " + MeasurementNode.Attributes["sourcename"].Value;
						}
					} else {
						sheadname="From " + MeasurementNode.Attributes["sourcename"].Value;
					}
					GetTemplateObject(SectionHeader,"Text").GetComponent<Text>().text = sheadname;
					
					rh -= 35f;
				}
				
				GameObject NewProp=GameObject.Instantiate(Templts [TypeAttribute.Value]);
				NewProp.transform.SetParent(od.transform);
				NewProp.transform.localRotation = Quaternion.identity;
				NewProp.transform.localScale = new Vector3 (1, 1, 1);
				NewProp.transform.localPosition = new Vector3 (0, rh, 0);
				NewProp.name = MeasurementNode.Attributes["name"].Value;
				vm.AddElement (NewProp);

				if (Grp!=null) {
					Grp.AddChild(NewProp);
				} else {
					NewProp.SetActive(true);
				}

				string Quality = "good";
				// Quality defaults to "good" when the attribute is absent; any other value tints
				// the value text yellow.
				try{Quality = MeasurementNode.Attributes["quality"].Value;}catch{};

				string pname = MeasurementNode.Attributes["name"].Value;
				// Rows without a numeric "id" are simply not recorded for property-change updates.
				try{POb.Add(new PropertyObject( int.Parse( MeasurementNode.Attributes["id"].Value), pname, TypeAttribute.Value, NewProp));}catch{};

				if (TypeAttribute.Value == "MEASUREMENT") {
					// An isolated measurement shows "Unknown (Isolation)" and gets no live
					// binding.
					if (Quality == "isolated") {
						GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName (pname);
						Text TU = GetTemplateObject (NewProp, "Value").GetComponent<Text> ();
						TU.text = "Unknown (Isolation)";
						rh -= NewProp.GetComponent<RectTransform> ().rect.height + 5f;
						continue;
					}
					
					string unval = GetXml (MeasurementNode, "measurement");
					string untext = GetXml (MeasurementNode, "units");
					string unprc = GetXml (MeasurementNode, "places");
					
					if (unval == string.Empty) {
						unval = "0";
					}
					
					// Builds a format from "places" and "units". For example, places "2" and units
					// "kW" give "{0:0.00}kW", so 23.456 shows as "23.46kW". A missing or
					// non-numeric places value gives "{0:0}". A value of "^" shows "NO DATA". Any
					// other non-numeric value makes float.Parse throw; float.Parse follows the
					// current culture.
					string fmt = "{0:0";
					int c = 0;
					
					try {
						c = int.Parse (unprc);
					} catch {
					}
					
					if (c != 0) {
						fmt = fmt + ".";
						for (int i = 0; i < c; i++) {
							fmt = fmt + "0";
						}
					}
					
					fmt = fmt + "}" + untext;
					
					string MVal=string.Empty;
					if (unval == "^") {
						MVal="NO DATA";
					} else {
						MVal=string.Format (fmt, float.Parse (unval));
					}
					
					GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName (pname);
					Text TF = GetTemplateObject (NewProp, "Value").GetComponent<Text> ();
					TF.text = MVal;
					if (Quality != "good") {
						TF.color = Color.yellow;
					}
					
					// The "measurement" child must exist here, even though an empty value was
					// earlier replaced with "0".
					XmlNode valpath = GetXmlNode (MeasurementNode, "measurement");
					XmlNode vanode = valpath.Attributes.GetNamedItem ("node");

					GameObject TrendBuild = GetTemplateObject (NewProp, "InfoButton");
					URLButton UBtn = TrendBuild.GetComponent<URLButton> ();
					UBtn.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + MeasurementNode.Attributes["source"].Value + "/" + MeasurementNode.Attributes["id"].Value;
					UBtn.UseSSO = true;

					// The trend and pin buttons stay hidden unless the live binding below
					// succeeds.
					TrendBuild.SetActive (false);

					GameObject PinB = GetTemplateObject (NewProp, "PinButton");
					PinB.SetActive (false);

					// A "node" attribute on the value marks the point as live; without it the row
					// stays static.
					if (vanode != null) {
						SharedVariable Var = B.AddComponent<SharedVariable> ();
						Var.Name = MeasurementNode.Attributes["name"].Value;
						Var.Value = unval;
						Var.Format = fmt;
						try {
							Var.Minimum = int.Parse (GetXml (MeasurementNode, "min"));
							Var.Maximum = int.Parse (GetXml (MeasurementNode, "max"));
						} catch {
						}

						if (fnd) {
							DDU = B.AddComponent<DynamicDataUser> ();
							fnd = false;
						}

						TextUIUpdateResponse TUR = NewProp.gameObject.AddComponent<TextUIUpdateResponse> ();
						TUR.Prefix = string.Empty;
						TUR.VarName = B.name + "." + Var.Name;
						TUR.ToUpdate = TF;

						try {
							// Feed key "source:id:node". A key already bound by an earlier row
							// throws on Add; only the warning is logged, and this row's pin and
							// trend buttons stay hidden.
							string qff = MeasurementNode.Attributes["source"].Value + ":" + MeasurementNode.Attributes["id"].Value + ":" + vanode.Value;
							VariableNames.Add (qff, Var);

							PinThis pn = PinB.GetComponent<PinThis> ();
							pn.PropertyName = Name + " " + pname;
							pn.Code = qff;
							pn.Format = Var.Format;
							pn.ARDIID = ID.ToString ();
							PinB.SetActive (true);

							TrendBuild.SetActive(true);
						} catch {
							Debug.LogWarning ("Conflicting Variable Binding!");
						}
					}
					
					rh -= NewProp.GetComponent<RectTransform> ().rect.height + 5f;
				}
				
				// The value shows the "on" text when "state" is "1", and the "off" text for
				// anything else. The variable format "|0=off|1=on" lets the response components
				// map raw states to labels.
				if (TypeAttribute.Value == "STATUS") {
					string unval = GetXml (MeasurementNode, "state");
					string unoff = GetXml (MeasurementNode, "off");
					string unon = GetXml (MeasurementNode, "on");
					
					string innerVal = unoff;
					if (unval == "1") {
						innerVal = unon;
					}
					
					GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName (pname);
					Text TF = GetTemplateObject (NewProp, "Value").GetComponent<Text> ();
					TF.text = innerVal;
					if (Quality != "good") {
						TF.color = Color.yellow;
					}
					
					XmlNode valpath = GetXmlNode (MeasurementNode, "state");
					XmlNode vanode = valpath.Attributes.GetNamedItem ("node");
					
					if (vanode != null) {
						SharedVariable Var = B.AddComponent<SharedVariable> ();
						Var.Name = MeasurementNode.Attributes["name"].Value;
						Var.Value = innerVal;
						Var.Format = "|0=" + unoff + "|1=" + unon;
						try {
							Var.Minimum = 0;
							Var.Maximum = 1;
						} catch {
						}

						if (fnd) {
							DDU = B.AddComponent<DynamicDataUser> ();
							fnd = false;
						}

						GameObject PinB = GetTemplateObject (NewProp, "PinButton");
						PinB.SetActive (false);

						GameObject TrendBuild = GetTemplateObject (NewProp, "BGImage");
						URLButton UBtn = TrendBuild.GetComponent<URLButton> ();
						UBtn.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + MeasurementNode.Attributes["source"].Value + "/" + MeasurementNode.Attributes["id"].Value;
						UBtn.UseSSO = true;

						TextUIBoolResponse TUR = NewProp.gameObject.AddComponent<TextUIBoolResponse> ();
						TUR.VarName = B.name + "." + Var.Name;
						TUR.ToUpdate = TF;
						TUR.ZeroText = unoff;
						TUR.OneText = unon;

						SpriteUIColourResponse Spr = NewProp.gameObject.AddComponent<SpriteUIColourResponse>();
						// By default, state "0" is red, "1" is green and "^" is grey. A
						// PropertyDisplay digital entry with the same id replaces them with its
						// Zero and One colours, and the last matching entry wins. Any failure
						// here, such as a missing component or a non-numeric id, keeps the
						// defaults.
						Color OnColour = Color.red;
						Color OffColour = Color.green;

						try{
							PropertyDisplay pd=DataCore.GetCore().GetComponent<PropertyDisplay>();
							int tid=int.Parse(MeasurementNode.Attributes["id"].Value);

							foreach (PropertyDisplay.Digital Checker in pd.Digitals) {
								if (Checker.ID==tid) {
									OnColour=Checker.Zero;
									OffColour=Checker.One;
								}
							}
						}catch{}

						Spr.States.Add (new SpriteUIColourResponse.State("0",OnColour));
						Spr.States.Add (new SpriteUIColourResponse.State("1",OffColour));
						Spr.States.Add (new SpriteUIColourResponse.State("^",new Color(0.3f,0.3f,0.3f,0.9f)));

						Spr.ToUpdate=GetTemplateObject(NewProp,"FGImage").GetComponent<Image>();
						Spr.VarName=B.name + "." + Var.Name;

						try {
							string qff = MeasurementNode.Attributes["source"].Value + ":" + MeasurementNode.Attributes["id"].Value + ":" + vanode.Value;
							VariableNames.Add (qff, Var);
							// Keys in DontAnimate are later registered with animation off.
							DontAnimate.Add(qff);

							PinThis pn = PinB.GetComponent<PinThis> ();
							pn.PropertyName = Name + " " + pname;
							pn.Code = qff;
							pn.Format = Var.Format;
							pn.ARDIID = ID.ToString ();
							PinB.SetActive (true);
						} catch {
							Debug.LogWarning ("Conflicting Variable Binding!");
						}
					}
					
					rh -= NewProp.GetComponent<RectTransform> ().rect.height + 25f;
				}
				
				// A STATE row shows the "text" child as it is and binds it without min or max.
				if (TypeAttribute.Value == "STATE") {
					string unval = GetXml (MeasurementNode, "text");
					GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName (pname);
					Text TF = GetTemplateObject (NewProp, "Value").GetComponent<Text> ();
					TF.text = unval;

					GameObject PinB = GetTemplateObject (NewProp, "PinButton");
					PinB.SetActive (false);

					GameObject TrendBuild = GetTemplateObject (NewProp, "InfoButton");
					URLButton UBtn = TrendBuild.GetComponent<URLButton> ();
					UBtn.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + MeasurementNode.Attributes["source"].Value + "/" + MeasurementNode.Attributes["id"].Value;
					UBtn.UseSSO = true;

					TrendBuild.SetActive (false);
					XmlNode valpath = GetXmlNode (MeasurementNode, "text");
					XmlNode vanode = valpath.Attributes.GetNamedItem ("node");
					
					if (vanode != null) {
						SharedVariable Var = B.AddComponent<SharedVariable> ();
						Var.Name = MeasurementNode.Attributes["name"].Value;
						Var.Value = unval;
						Var.Format = "{0}";
						try {
							Var.Minimum = 0;
							Var.Maximum = 0;
						} catch {
						}

						if (fnd) {
							DDU = B.AddComponent<DynamicDataUser> ();
							fnd = false;
						}

						TextUIUpdateResponse TUR = NewProp.gameObject.AddComponent<TextUIUpdateResponse> ();
						TUR.Prefix = string.Empty;
						TUR.VarName = B.name + "." + Var.Name;
						TUR.ToUpdate = TF;
						if (Quality != "good") {
							TF.color = Color.yellow;
						}

						try {
							string qff = MeasurementNode.Attributes["source"].Value + ":" + MeasurementNode.Attributes["id"].Value + ":" + vanode.Value;
							VariableNames.Add (qff, Var);
							DontAnimate.Add(qff);

							PinThis pn = PinB.GetComponent<PinThis> ();
							pn.PropertyName = Name + " " + pname;
							pn.Code = qff;
							pn.Format = Var.Format;
							pn.ARDIID = ID.ToString ();
							PinB.SetActive (true);
							TrendBuild.SetActive (true);
						} catch {
							Debug.LogWarning ("Conflicting Variable Binding!");
						}
					}
					
					rh -= NewProp.GetComponent<RectTransform> ().rect.height + 25f;
				}
				
				if (TypeAttribute.Value == "ENUM") {
					string unval = GetXml (MeasurementNode, "value");
					
					GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName (pname);
					Text TF = GetTemplateObject (NewProp, "Value").GetComponent<Text> ();
					
					string unenm = GetXml (MeasurementNode, "enum");
					// The enum table has the form "0=Stopped^1=Running^2-5=Fault". A single key
					// must equal the value exactly. A range matches by string comparison, so with
					// "3" the range 2-5 gives "Fault", but "10" falls below "2". A range whose two
					// bounds are equal never runs its loop. Once the value is replaced, later
					// entries test the label text.
					string[] sps = unenm.Split ('^');
					
					foreach (string s in sps) {
						string[] cps = s.Split ('=');
						
						if (cps.Length > 1) {
							string[] cps2 = cps [0].Split ('-');
							if (cps2.Length == 1) {
								if (unval == cps2 [0]) {
									unval = cps [1];
								}
							} else {
								for (int i = int.Parse (cps2 [0]); i < int.Parse (cps2 [1]); i++) {
									if (unval.CompareTo (cps2 [0]) >= 0 && unval.CompareTo (cps2 [1]) <= 0) {
										unval = cps [1];
									}
								}
							}
						}
					}
					TF.text = unval;
					if (Quality != "good") {
						TF.color = Color.yellow;
					}

					GameObject PinB = GetTemplateObject (NewProp, "PinButton");
					PinB.SetActive (false);
					
					XmlNode valpath = GetXmlNode (MeasurementNode, "value");
					XmlNode vanode = valpath.Attributes.GetNamedItem ("node");
					
					if (vanode != null) {
						SharedVariable Var = B.AddComponent<SharedVariable> ();
						Var.Name = MeasurementNode.Attributes["name"].Value;
						Var.Value = unval;
						Var.Format = "{0}";
						try {
							Var.Minimum = 0;
							Var.Maximum = 0;

							// Expands the table into a format. "0=Stopped^2-4=Fault" gives
							// "|0=Stopped|2=Fault|3=Fault", with the upper bound excluded, and
							// Maximum becomes the highest single key or range end (4). A parse
							// failure leaves Format at "{0}".
							string targ = string.Empty;
							
							sps = unenm.Split ('^');
							
							foreach (string s in sps) {
								string[] cps = s.Split ('=');
								
								if (cps.Length > 1) {
									string[] cps2 = cps [0].Split ('-');
									if (cps2.Length == 1) {
										targ += "|" + cps2 [0] + "=" + cps [1];
										int yy = int.Parse (cps2 [0]);
										if (yy > Var.Maximum) {
											Var.Maximum = yy;
										}
									} else {
										for (int i = int.Parse (cps2 [0]); i < int.Parse (cps2 [1]); i++) {
											targ += "|" + i.ToString () + "=" + cps [1];
											int ys = int.Parse (cps2 [1]);
											if (ys > Var.Maximum) {
												Var.Maximum = ys;
											}
										}
									}
								}
							}
							
							Var.Format = targ;
						} catch {
						}

						GameObject TrendBuild = GetTemplateObject (NewProp, "InfoButton");
						URLButton UBtn = TrendBuild.GetComponent<URLButton> ();
						UBtn.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + MeasurementNode.Attributes["source"].Value + "/" + MeasurementNode.Attributes["id"].Value;
						UBtn.UseSSO = true;

						if (fnd) {
							DDU = B.AddComponent<DynamicDataUser> ();
							fnd = false;
						}
						
						TextUIUpdateResponse TUR = NewProp.gameObject.AddComponent<TextUIUpdateResponse> ();
						TUR.Prefix = string.Empty;
						TUR.VarName = B.name + "." + Var.Name;
						TUR.ToUpdate = TF;

						try {
							string qff = MeasurementNode.Attributes["source"].Value + ":" + MeasurementNode.Attributes["id"].Value + ":" + vanode.Value;
							VariableNames.Add (qff, Var);
							DontAnimate.Add(qff);

							PinThis pn = PinB.GetComponent<PinThis> ();
							pn.PropertyName = Name + " " + pname;
							pn.Code = qff;
							pn.Format = Var.Format;
							pn.ARDIID = ID.ToString ();
							PinB.SetActive (true);
						} catch {
							Debug.LogWarning ("Conflicting Variable Binding!");
						}
					}
					
					rh -= NewProp.GetComponent<RectTransform> ().rect.height + 25f;
				}
				
				// The text shown comes from the "text" child, which must exist; the binding key
				// ends in ":text" instead of the node attribute.
				if (TypeAttribute.Value == "LOOKUP") {
					string unval = GetXml (MeasurementNode, "value");
					
					GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName (pname);
					Text TF = GetTemplateObject (NewProp, "Value").GetComponent<Text> ();
					XmlNode TR = GetXmlNode (MeasurementNode, "text");
					
					TF.text = TR.InnerText;

					GameObject PinB = GetTemplateObject (NewProp, "PinButton");
					PinB.SetActive (false);
					
					XmlNode valpath = GetXmlNode (MeasurementNode, "value");
					XmlNode vanode = valpath.Attributes.GetNamedItem ("node");
					
					if (vanode != null) {
						SharedVariable Var = B.AddComponent<SharedVariable> ();
						Var.Name = MeasurementNode.Attributes["name"].Value;
						Var.Value = unval;
						Var.Format = "{0}";
						try {
							Var.Minimum = 0;
							Var.Maximum = 0;
							
							string targ = "{0}";
							
							Var.Format = targ;
							Var.Value = TR.InnerText;
						} catch {
						}
						
						if (fnd) {
							DDU = B.AddComponent<DynamicDataUser> ();
							fnd = false;
						}

						TextUIUpdateResponse TUR = NewProp.gameObject.AddComponent<TextUIUpdateResponse> ();
						TUR.Prefix = string.Empty;
						TUR.VarName = B.name + "." + Var.Name;
						TUR.ToUpdate = TF;
						if (Quality != "good") {
							TF.color = Color.yellow;
						}

						try {
							string qff = MeasurementNode.Attributes["source"].Value + ":" + MeasurementNode.Attributes["id"].Value + ":text";
							VariableNames.Add (qff, Var);
							DontAnimate.Add(qff);

							PinThis pn = PinB.GetComponent<PinThis> ();
							pn.PropertyName = Name + " " + pname;
							pn.Code = qff;
							pn.Format = Var.Format;
							pn.ARDIID = ID.ToString ();
							PinB.SetActive (true);
						} catch {
							Debug.LogWarning ("Conflicting Variable Binding!");
						}
					}
					
					rh -= NewProp.GetComponent<RectTransform> ().rect.height + 25f;
				}
			}

			switch (ssp) {
			case "local":
				ssp="monitors";
				break;
			case "monitors":
				ssp="template";
				break;
			case "template":
				ssp="reference";
				break;
			case "reference":
				ssp="secondary";
				break;
			case "secondary":
				ssp=string.Empty;
				break;
			}

		}

		// The interaction system is updated after all the data rows exist under the panel.
		InteractionSystem IS = DataCore.GetCore ().GetComponent<InteractionSystem> ();
		IS.UpdateListUnder (B);
		
		// Every binding collected in this build is registered. Alerts and measurements are
		// registered with animation on; STATUS, STATE, ENUM and LOOKUP keys are registered with it
		// off.
		if (VariableNames.Count > 0) {
			DynamicServerSource dss = DataCore.GetCore ().GetComponent<DynamicServerSource> ();
			foreach (KeyValuePair<string,SharedVariable> kv in VariableNames) {
				if (DontAnimate.Contains(kv.Key)) {
					dss.AddData (kv.Value, kv.Key, false);	
				} else {
					dss.AddData (kv.Value, kv.Key, true);	
				}
			}
		}


		//Secondaries
		XmlNode PropertiesNode = nProps;
		
		bool scp=false;

		List<XmlNode> Nodes=new List<XmlNode>();

		// Selects the static properties. IPADDRESS passes this filter when a TEXT template exists,
		// but below it is drawn only if an IPADDRESS template exists too. Every child is assumed
		// to be an element, because Attributes is read without a null check.
		foreach (XmlNode nd in PropertiesNode.ChildNodes) {
			XmlNode TypeAttribute=nd.Attributes.GetNamedItem ("type");
			if (TypeAttribute==null) continue;
			string st = TypeAttribute.Value;
			if (st == "IPADDRESS") {
				st = "TEXT";
			}

			if (TypeAttribute != null && Templts.ContainsKey (st)) {
				if (TypeAttribute.Value == "TAG") {
					continue;
				}

				if (TypeAttribute.Value == "MEASUREMENT" || TypeAttribute.Value == "STATUS" || TypeAttribute.Value == "STATE") {
					continue;
				}

				Nodes.Add(nd);
			}
		}

		// List.Sort is not stable, so properties of the same type may change order.
		Nodes.Sort (CompareXmlNodes);

		foreach (XmlNode nd in Nodes) {
			if (nd.Attributes != null) {
				XmlNode TypeAttribute = nd.Attributes.GetNamedItem ("type");
				GameObject NewProp = null;
				if (TypeAttribute != null) {
					string zsd=TypeAttribute.Value;
					if (Templts.ContainsKey (zsd)) {
						if (TypeAttribute.Value == "TAG") {
							continue;
						}

						if (TypeAttribute.Value == "MEASUREMENT" || TypeAttribute.Value == "STATUS" || TypeAttribute.Value == "STATE" || TypeAttribute.Value == "ENUM" || TypeAttribute.Value == "LOOKUP") {
							continue;
						}

						// A single "Properties" header is placed before the first static row.
						if (!scp) {
							scp = true;
							GameObject SectionHeader = GameObject.Instantiate (Templts ["SECTION"]);
							SectionHeader.transform.SetParent (od.transform);
							SectionHeader.transform.localRotation = Quaternion.identity;
							SectionHeader.transform.localScale = new Vector3 (1, 1, 1);
							SectionHeader.transform.localPosition = new Vector3 (-10, rh, 0);
							SectionHeader.name = nd.Attributes["name"].Value;
							vm.AddElement (SectionHeader);
							SectionHeader.SetActive (true);
							GetTemplateObject (SectionHeader, "Text").GetComponent<Text> ().text = "Properties";
							
							rh -= 35f;
						}
						
						NewProp = GameObject.Instantiate (Templts [TypeAttribute.Value]);
						NewProp.transform.SetParent (od.transform);
						NewProp.transform.localRotation = Quaternion.identity;
						NewProp.transform.localScale = new Vector3 (1, 1, 1);
						NewProp.transform.localPosition = new Vector3 (0, rh, 0);
						NewProp.name = nd.Attributes["name"].Value;
						vm.AddElement (NewProp);
						NewProp.SetActive (true);
						string nam = nd.Attributes["name"].Value;
						try{POb.Add(new PropertyObject( int.Parse( nd.Attributes["id"].Value), nam, TypeAttribute.Value, NewProp));}catch{};
						
						// TEXT and DETAIL rows show "name: text" with "<br/>" replaced by spaces.
						// When the template has no Value object, the FieldName text is used
						// instead.
						if (TypeAttribute.Value == "TEXT" || TypeAttribute.Value == "DETAIL") {
							string txtv = string.Empty;
							try {
								txtv = GetXml (nd, "text");
							} catch {
								try {
									txtv = nd.Value;
								} catch {
									Debug.LogWarning ("Can't Deal With Value!");
								}
							}
							txtv = txtv.Replace ("<br/>", " ");
							
							try {
								GetTemplateObject (NewProp, "Value").GetComponent<Text> ().text =nam + ": " + txtv;
							} catch {
								try {
									GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text =nam + ": " + txtv;
								} catch {
									Debug.Log ("Couldn't find the actual text object!");
								}
							}
						}
						
						if (TypeAttribute.Value == "IPADDRESS") {
							string txtv = string.Empty;
							try {
								txtv = GetXml (nd, "ipv4");
							} catch {
							}
							
							try {
								GetTemplateObject (NewProp, "Value").GetComponent<Text> ().text = nam + ": " + txtv;
							} catch {
								try {
									GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = nam + ": " + txtv;
								} catch {
									Debug.Log ("Couldn't find the actual text object!");
								}
							}
						}

						// The shortname is shown as the related asset and the cleaned property
						// name as the relation. A missing or non-numeric id gives the search
						// button -1.
						if (TypeAttribute.Value == "ASSETREF") {
							string txtv = string.Empty;
							try {
								txtv = GetXml (nd, "shortname");

							} catch {
							}
							GetTemplateObject (NewProp, "RelTo").GetComponent<Text> ().text = txtv;
							GetTemplateObject (NewProp, "RelDesc").GetComponent<Text> ().text = CleanPropName(nd.Attributes["name"].Value);

							GameObject BTG = GetTemplateObject (NewProp, "Button");
							
							string t1=GetXml (nd,"id");
							int RelID = -1;
							try{RelID=int.Parse(t1);}catch{};
							BTG.GetComponent<SearchRelatedAsset> ().ARDIID = RelID;
						}

						// The URL address is used verbatim, with no server prefix and no single
						// sign-on.
						if (TypeAttribute.Value == "URL") {
							GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName(nd.Attributes["name"].Value);

							GameObject BTz = GetTemplateObject (NewProp, "URLButton");
							BTz.GetComponent<URLButton> ().URL = GetXml (nd, "address");

							BTz = GetTemplateObject (NewProp, "FieldName");
							BTz.GetComponent<URLButton> ().URL = GetXml (nd, "address");
						}
						
						// The warnings list is split on '^'. Each entry clones the Indicator 75
						// units to the right of the previous one and links it to the server's
						// warnings media, with spaces encoded as %20. The original indicator is
						// then hidden.
						if (TypeAttribute.Value == "WARNINGS") {
							GameObject Pb = GetTemplateObject (NewProp, "Indicator");
							string txtv = GetXml (nd, "warnings");
							
							string[] sps=txtv.Split ('^');
							
							int xj=0;
							
							RectTransform rtb = Pb.GetComponent<RectTransform> ();
							
							foreach (string sp in sps) {
								GameObject NewPropB=GameObject.Instantiate(Pb);
								NewPropB.transform.SetParent(Pb.transform.parent,false);
								RectTransform rtn=NewPropB.GetComponent<RectTransform>();
								rtn.anchoredPosition = new Vector2(rtb.anchoredPosition.x + xj, rtb.anchoredPosition.y);

								string Base = Srv.WebURL;
								int ix = Base.IndexOf ("/s/");
								if (ix != -1) {
									Base = Base.Substring (0, ix);
								}
								if (Base [0] != 'h' || Base [1] != 't') {
									Base = "http://" + Base;
								}
								Debug.Log ("Grabbing " + Base + "/media/warnings/" + sp + ".png");
								
								xj=xj+75;
								NewPropB.SetActive(true);
								URLButton UB = NewPropB.GetComponent<URLButton> ();
								UB.URL = "http://" + Srv.WebURL + "/media/warnings/" + sp.Replace(" ", "%20");
								UB.UseSSO=true;
							}
							
							Pb.SetActive (false);
						}
						
						if (TypeAttribute.Value == "FETCHPAGE") {
							GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName(nd.Attributes["name"].Value);
							
							GameObject BTz = GetTemplateObject (NewProp, "URLButton");
							BTz.GetComponent<URLButton> ().URL = GetXml (nd, "url");
							
							BTz = GetTemplateObject (NewProp, "FieldName");
							BTz.GetComponent<URLButton> ().URL = GetXml (nd, "url");
						}
						
						// A state of "1" tints both the button image and the label red.
						if (TypeAttribute.Value == "STATUSPAGE") {
							bool isYes = false;
							string txtv = GetXml (nd, "state");
							
							if (txtv == "1") {
								isYes = true;
							}
							GetTemplateObject (NewProp, "FieldName").GetComponent<Text> ().text = CleanPropName(GetXml (nd, "text"));
							
							GameObject BTz = GetTemplateObject (NewProp, "URLButton");
							BTz.GetComponent<URLButton> ().URL = GetXml (nd, "url");
							
							if (isYes) {
								BTz.GetComponent<Image> ().color = new Color(0.8f,0.2f,0.2f);
							}
							
							BTz = GetTemplateObject (NewProp, "FieldName");
							BTz.GetComponent<URLButton> ().URL = GetXml (nd, "url");
							
							if (isYes) {
								BTz.GetComponent<Text>().color = new Color(0.8f,0.2f,0.2f);
							}
						}
						rh -= NewProp.GetComponent<RectTransform> ().rect.height + 5f;
					}
				} else {
					Debug.Log ("Property " + nd.Name + " ( " + nd.InnerXml + " ) Has No Type!");
				}
			}
		}

		Lst.Refresh ();

		// Unlike the menu and relationship layouts, the panel height here is capped at 350 but has
		// no minimum. For example, rh -100 gives 100 and rh -500 gives 350.
		rh -= 75f;

		GameObject OBJP = GetTemplateObject (B, "Panel");
		float MinusRH = rh;
		if (Mathf.Abs (MinusRH) > 350f) {
			MinusRH = -350f;
		}

		RectTransform rct = OBJP.GetComponent<RectTransform> ();
		rct.sizeDelta = new Vector2 (350f, -MinusRH);

		OBJP = GetTemplateObject (B, "ScrollRegion");
		OBJP.transform.localPosition += new Vector3 (0, -(AdderHead-20), 0f);
		rct = OBJP.GetComponent<RectTransform> ();
		rct.offsetMin = new Vector2 (0,0);

		OBJP = GetTemplateObject (B, "Details");
		rct = OBJP.GetComponent<RectTransform> ();
		rct.sizeDelta = new Vector2 (-350f, -rh-75f);


		Debug.LogWarning ("Applied Manager Positions!");

		// Runs after every row is added to the manager, so it is initialised with the complete
		// list.
		vm.Initialise ();
	}

	/// <summary>
	/// Feed key to variable for the current build. Measurement keys are "source:id:node" and alert
	/// keys are "asset:-1:alertId".
	/// </summary>
	Dictionary<string, SharedVariable> VariableNames=new Dictionary<string, SharedVariable>();

	List<string> DontAnimate = new List<string> ();

	void Start ()
	{
	}

	/// <summary>
	/// Shows the overlay and the loading indicator before starting the request; the reply replaces
	/// the indicator through CreateTwoD.
	/// </summary>
	public void Refresh ()
	{
		SetOverlay (this.gameObject);
		LoadingIndicator (this.gameObject, 0);

		StartCoroutine (RequestAsset (ActiveARDIID.ToString ()));
	}

	/// <summary>
	/// Each destroy is wrapped on its own, so a failure on one tracked object does not stop the
	/// others from being removed.
	/// </summary>
	void OnDestroy()
	{
		foreach (var oftrack in OffsetTracking) {
			AR2DCanvas.Unregister (oftrack.Obj);

			try {
				Destroy (oftrack.Obj);
			} catch { }
			try {
				Destroy (oftrack.Parent);
			} catch { }
			try {
				Destroy (oftrack.Proxy);
			} catch { }
		}

		OffsetTracking.Clear ();
	}

	void Update ()
	{
	}
}
