/*
 * Builds a list of scene buttons by cloning a hidden template button into the template's parent.
 * Load fills the list from every scene of the owning Scene360. ProcessResponse fills it from the
 * scene elements of a camera-search XML reply, keeping only those that match one of those scenes.
 * Search waits 0.7 s after the last query change before PerformSearch either reloads the full list
 * or calls the server's camerasearch API with ProcessResponse as the callback. Load is the only
 * place that sets Master, which the reply handler and Start both read, so it must run first. Start
 * can skip the list entirely when launch arguments name a scene or an asset.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraList : MonoBehaviour
{
    public GameObject ButtonToCopy;
    public InputField SearchText; //Link to text field
    /// <summary>
    /// Set only by Load; ProcessResponse and Start read it, so Load must have run before either of
    /// them.
    /// </summary>
    Scene360 Master; //Who owns this list?
    public bool SearchMode;
	public Camera MainCam;
    /// <summary>
    /// Sort key for one list entry; buttons are laid out in sorted order, with the first entry at
    /// height 0.
    /// </summary>
    class SceneInfo : IComparable<SceneInfo>
    {
        public string Name;
        public int SceneID;
        public bool Bump; //Should it be placed at the bottom regardless of alpha order?
        /// <summary>
        /// -1 means no lookat target; only ProcessResponse sets it, from the reply's lookatid
        /// element.
        /// </summary>
        public int LookatID = -1;
        /// <summary>
        /// A bump entry sorts before any non-bump entry whatever the names; otherwise names are
        /// compared with string.CompareTo, which is culture-sensitive. Example: 'Main Entrance'
        /// (bump) comes before 'Atrium'.
        /// </summary>
        public int CompareTo(SceneInfo other)
        {
            if(Bump && !other.Bump) // This one is 'bump', other is not.
                return -1; //It needs to go to the bottom
            if(!Bump && other.Bump) // This one isn't bump, other is.
                return 1 ; // This one should be placed above 'bump'
            return Name.CompareTo(other.Name);
        }
    }
    string SearchQuery;
    /// <summary>
    /// Time at which a pending search fires; -1 means no search is pending.
    /// </summary>
    float Timing = -1;
    void NewContent(string S)
    {

        XmlDocument T = new XmlDocument();
        T.LoadXml(S);

    }

	/// <summary>
	/// Each call restarts the 0.7 s wait, so typing 'abc' quickly sends one search for 'abc' after
	/// the last keystroke, not three.
	/// </summary>
	public void Search(string s){
		SearchQuery = s;
        Timing = Time.time + 0.7f;

	}

    void Update()
    {
        // Timing goes back to -1 before searching, so each scheduled search fires exactly once.
        if(Timing > 0 && Time.time > Timing)
        {
            Timing = -1;
            PerformSearch();
        }
    }

    /// <summary>
    /// Callback for camerasearch replies. It clears the old buttons, reads each scene element's
    /// name, id and lookatid children, sorts the entries and makes one button per Master scene
    /// whose ARDIID equals an entry's id; ids with no matching scene produce nothing.
    /// </summary>
    void ProcessResponse(string s)
    {
        //The result is xml, so first let's turn our text into an XML Document.
        XmlDocument T = new XmlDocument();
        T.LoadXml(s);

        XmlNodeList Res;

        //Okay, we know that each asset has its own container, so let's get that XML Node.
        Res = T.GetElementsByTagName("scene");
        //Oh, wait, let's clear out our list.
        foreach (Transform child in ButtonToCopy.transform.parent.transform) {
            // Every sibling except the template is destroyed; Unity's Destroy takes effect at the
            // end of the frame.
            if(child!=ButtonToCopy.transform)
            Destroy(child.gameObject);
        }

        float Height = 0;
        // The template stays hidden; only its clones are shown.
        ButtonToCopy.SetActive(false);
        int Index = -1;

        RectTransform GuideRect = ButtonToCopy.GetComponent<RectTransform>();

        // These record the last 'From' lookat entry, so a single result can be opened directly at
        // the end.
        int LooksLikeScene = -1;
        int LooksFor = -1;
        int Numbers = 0;

        List<SceneInfo> SortedIDs = new List<SceneInfo>();
        //Now we alphabetize.
        foreach(XmlNode Node in Res)
        {
            // InnerText is the fallback title used when there is no name child.
            string Title = Node.InnerText;
            string LookAtId=String.Empty;
            string TargetNum=String.Empty; //Okay, so this is only here to protect the program in case something GOES WRONG, WHICH IT DOESN'T.

	    foreach (XmlNode Attrs in Node.ChildNodes)
            {
                if(Attrs.Name=="name")
                    Title = Attrs.InnerText;
                if(Attrs.Name=="id")
                    TargetNum = Attrs.InnerText;
                if(Attrs.Name=="lookatid")
                    LookAtId = Attrs.InnerText;
            }

            // int.Parse throws when the element has no id child (TargetNum stays empty), so one
            // such element stops the whole rebuild partway.
            var NewID = int.Parse(TargetNum);

            var i = new SceneInfo();
            i.Name = Title;
            if(LookAtId!=String.Empty)
                i.LookatID = int.Parse(LookAtId);

            i.SceneID = NewID;
            SortedIDs.Add(i);
        }
        // Reply entries never set Bump, so this is a plain name sort.
        SortedIDs.Sort();

        foreach (var I in SortedIDs)
        {
            Index = -1;
            // A scene ID that appears more than once in Master.Scenes gets one button per match.
            foreach (Scene360.Scene RealScene in Master.Scenes)
            {
                Index++;
                if (RealScene.ARDIID == I.SceneID)
                {
                    Numbers++;
                    GameObject NewButton = Instantiate(ButtonToCopy) as GameObject;
                    RectTransform Rect = NewButton.GetComponent<RectTransform>();
		            // Passing false keeps the clone's local layout values, so it sits in the
		            // template's container the same way the template does.
		            Rect.SetParent(GuideRect.parent, false);
                    Rect.sizeDelta = GuideRect.sizeDelta;
                    // Buttons stack downward. With a template height of 60, each row drops 100
                    // units, giving 0, -100, -200.
                    Rect.anchoredPosition = new Vector2(Rect.anchoredPosition.x, Height);
                    Text[] NewText = NewButton.GetComponentsInChildren<Text>();
                    NewText[0].text = I.Name;
                    Rect.gameObject.SetActive(true);
                    CameraSelectButton CN = NewButton.GetComponentsInChildren<CameraSelectButton>()[0];
                    CN.SceneNumber = I.SceneID;
                    CN.SearchMode = SearchMode;

                    if(I.LookatID!=-1)
                    {
                        // An ordinal 'From' prefix marks an entry that can be opened straight
                        // away: it is tinted pink and recorded for the single-result case.
                        if(I.Name.StartsWith("From", StringComparison.Ordinal))
                        {
                            LooksLikeScene = CN.SceneNumber;
                            LooksFor = I.LookatID;
                            NewButton.transform.GetChild(0).GetComponent<Image>().color = new Color(1f,0.6f,1f,1f); //THis is a lookat thing
                        }
                        else
                        {
                            // Other lookat entries get CL and Specific false, so clicking them
                            // calls FindCamerasFor with the lookat ID instead of moving.
                            CN.CL = this;
                            CN.Specific = false;
                            NewButton.transform.GetChild(0).GetComponent<Image>().color = new Color(0.2f,0.9f,0.2f,1f);  //This one has an ID.
                        }
                        CN.LookAtID = I.LookatID;
                    }
                    
                    CN.ParentUI = this.gameObject;
                    Height -= GuideRect.sizeDelta.y + 40;
                }
            }
        }
        
        // The list jumps straight to the scene and closes itself only when exactly one button was
        // built and that button was a 'From' entry.
        if(Numbers==1&&LooksLikeScene!=-1) //If there are exactly one
            {
                // The template is inactive, so the includeInactive argument is needed to find its
                // CameraSelectButton and the Viewer it references.
                var CurrentScene = ButtonToCopy.GetComponentsInChildren<CameraSelectButton>(true)[0].Viewer;
                CurrentScene.enabled = true;
                CurrentScene.MoveToScene(LooksLikeScene,LooksFor);
                this.gameObject.SetActive(false);
            }
    }

    /// <summary>
    /// Clears both the stored query and the text field, then rebuilds the full list at once instead
    /// of waiting out the delay.
    /// </summary>
    public void ResetList(bool Search)
    {
        SearchMode = Search;
        SearchQuery = string.Empty;
        SearchText.text = string.Empty;
        PerformSearch();
        this.gameObject.SetActive(true);
    }

    void PerformSearch()
    {
        // An empty query reloads every scene from Master; any other query goes to the server, and
        // the reply rebuilds the list.
        if (SearchQuery == string.Empty)
        {
            Load(Master);
        }
        else
        {
            ARDIServer A = DataCore.GetCore().GetComponent<ARDIServer>();
                A.CallAPI("360/camerasearch?version=2&query=" + SearchQuery, ProcessResponse);
            

        }
    }

	/// <summary>
	/// Special entry point for dealing with 'linked' scenes.
	/// </summary>
	public void FindCamerasFor(int ID){
		// %23 is the URL-encoded '#', so the server receives '#' followed by the ID.
		ARDIServer A = DataCore.GetCore().GetComponent<ARDIServer>();
		A.CallAPI("360/camerasearch?version=2&query=%23" + ID, ProcessResponse);
	}

	void OpenFirstCameraFor(int ID){

		ARDIServer A = DataCore.GetCore().GetComponent<ARDIServer>();
		A.CallAPI("360/camerasearch?version=2&query=" + SearchQuery, ProcessResponse);
	}

    /// <summary>
    /// Load in a list of Camera names.  Which is kind of wasteful.
    /// </summary>
    public void Load(Scene360 Mas)
    {
        // Uses the same clear, sort and stacking steps as ProcessResponse, but with no server call
        // and no lookat handling.
        Master = Mas;
        foreach (Transform child in ButtonToCopy.transform.parent.transform) {
            if(child!=ButtonToCopy.transform)
            Destroy(child.gameObject);
        }

        float Height = 0;
        ButtonToCopy.SetActive(false);
        int Index = -1;
        Debug.LogWarning("There are " + Master.Scenes.Count + " Scenes!");
        RectTransform GuideRect = ButtonToCopy.GetComponent<RectTransform>();

        List<SceneInfo> SortedIDs = new List<SceneInfo>();
        //Now we alphabetize.
        foreach(var S in Master.Scenes)
        {
            var i = new SceneInfo();
            i.Name = S.Name;
            // A name that equals 'entrance' or 'entry', or contains one of them after a space, in
            // any case, gets Bump and sorts first; 'Main Entry' qualifies, 'Reentry' does not.
            if(i.Name.ToLower()=="entrance" || i.Name.ToLower().Contains(" entrance"))
                i.Bump = true;
            if(i.Name.ToLower()=="entry" || i.Name.ToLower().Contains(" entry"))
                i.Bump = true;
            i.SceneID = S.ARDIID;
            SortedIDs.Add(i);
        }
        SortedIDs.Sort();

        foreach (var I in SortedIDs)
        {
            Index++;
            GameObject NewButton = Instantiate(ButtonToCopy) as GameObject;
            RectTransform Rect = NewButton.GetComponent<RectTransform>();
		    Rect.SetParent(GuideRect.parent, false);
            Rect.sizeDelta = GuideRect.sizeDelta;
            Rect.anchoredPosition = new Vector2(Rect.anchoredPosition.x, Height);
            Text[] NewText = NewButton.GetComponentsInChildren<Text>();
            NewText[0].text = I.Name;
            Rect.gameObject.SetActive(true);
            CameraSelectButton CN = NewButton.GetComponentsInChildren<CameraSelectButton>()[0];
            CN.SceneNumber = I.SceneID;
            CN.ParentUI = this.gameObject;
            CN.SearchMode = SearchMode;
            Height -= GuideRect.sizeDelta.y + 40;
        }
    }
    // Use this for initialization
    void Start()
    {
        ARDIServer S = DataCore.GetCore().GetComponent<ARDIServer>();
        // Launch arguments are checked only when the server component is set to load from
        // parameters.
        if (S.LoadingFromParameters)
        {
            string[] args = null;
            // More than two entries are required, and TestLineArgs takes precedence over the
            // process's real command line.
            if (S.TestLineArgs.Length > 2)
                args = S.TestLineArgs; //Assume M$ forgot to set this up.
            else
            if (Environment.GetCommandLineArgs().Length > 2)
                args = Environment.GetCommandLineArgs();

            bool AssetMode = false;
            // The loop stops one short of the end so args[i+1] always exists; a flag in last
            // position is ignored.
            for(int i=0;i<args.Length-1;i++)
            {
                // A value that fails to parse is skipped silently and leaves AssetMode unchanged.
                if(args[i].ToLower()=="--scene")
                    try
                    {
                        int SceneNum = int.Parse(args[i+1]);
                        Master.FirstScene = SceneNum;
                        AssetMode = true;
                    }
                    catch
                    {
                    }
                if(args[i].ToLower()=="--asset")
                    try
                    {
                        int AssetNum = int.Parse(args[i+1]);
                        Master.FirstAssetID = AssetNum;
                        AssetMode = true;
                    }
                    catch
                    {
                    }
            }
            // When a scene or asset ID was parsed, the viewer is enabled directly, parameter
            // loading is switched off so it happens only once, and the list is hidden.
            if(AssetMode)
            {
                Master.enabled = true;
                S.LoadingFromParameters = false;
                this.gameObject.SetActive(false);
            }
        }
    }
}
