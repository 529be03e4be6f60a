/*
 * Loads an XML script, turns its child elements into ScriptStep objects by reflection, and plays
 * them in a coroutine. RunFile and LoadScriptFrom download the XML, while Run takes it as a
 * string; both paths reach StartScript. StartScript expands for loops, records markers, fills
 * fields and properties from attributes, and wraps the steps in fades unless the script asks for
 * manualfade. RunScript begins the steps in order and waits only while the current step is
 * blocking. It then ends persistent steps and calls Cleanup in reverse order, while Update drives
 * OnUpdate for every step that did not finish in Begin.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

public class ScriptSystem2 : MonoBehaviour {

    public ScriptSystemNewUI UI;

    /// <summary>
    /// When true, the component removes itself after the run. Both factory methods set it.
    /// </summary>
    private bool SelfDestruct = true;

    private XmlNodeList StepList;
    /// <summary>
    /// Maps each marker name to its node position. A repeated name makes Dictionary.Add throw,
    /// which aborts StartScript.
    /// </summary>
    private Dictionary<string, int> Markers = new Dictionary<string, int>();

    private List<ScriptStep> Steps = new List<ScriptStep>();
    /// <summary>
    /// Steps still unfinished after Begin. Update keeps calling OnUpdate on them.
    /// </summary>
    private List<ScriptStep> WaitingOn = new List<ScriptStep>();

    public GameObject FocusedObject;


    private bool isPlaying = false;

    public string Folder = string.Empty;

    private bool FreezeCamera = false;
    private bool ReturnCamera = false;

    void Start() {
        UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
    }

    public static ScriptSystem2 RunFile(GameObject GO, string Filename) {
        string proto = "http";
        string U = string.Empty;
        int res = Filename.IndexOf("//");
        if (res == -1) {
            proto = "file";
            U = string.Concat(U, proto, ":///", Filename.Replace("\\", "/").TrimStart('/'));
        } else {
            proto = Filename.Substring(0, res).ToLower();
            U = Filename;
        }

        int lst = U.LastIndexOf('/');

        ScriptSystem2 SS2 = GO.AddComponent<ScriptSystem2>();
        SS2.SelfDestruct = true;
        SS2.Folder = U.Substring(0, lst);
        SS2.LoadScriptFrom(U);

        return SS2;
    }

    /// <summary>
    /// Waits for the download. On error it only logs, and no script starts.
    /// </summary>
    IEnumerator LoadExternalScript(string URL) {
        WWW Downloader = new WWW(URL);
        yield return Downloader;
        if (string.IsNullOrEmpty(Downloader.error)) {
            StartScript(Downloader.text);
        } else {
            Debug.LogError("Unable to retrieve script: " + Downloader.error);
        }
    }

    IEnumerator FetchExternal(ScriptResource SR) {
        SR.State = ScriptResource.DownloadState.downloading;
        if (Folder != string.Empty) {
            if (Folder[Folder.Length - 1] != '/') {
                Folder += "/";
            }
        }

        SR.Content = new WWW(Folder + SR.URL);
        yield return SR.Content;

        if (string.IsNullOrEmpty(SR.Content.error)) {
            SR.State = ScriptResource.DownloadState.success;
        } else {
            SR.State = ScriptResource.DownloadState.failed;
            Debug.LogError("Unable to download external resource " + SR.URL + " : " + SR.Content.error);
        }
    }

    /// <summary>
    /// Returns at once with State pending, the enum default. Callers such as voiceover poll State
    /// each frame.
    /// </summary>
    public ScriptResource GetExternalResource(string URL) {
        ScriptResource RS = new ScriptResource();
        RS.URL = URL;

        StartCoroutine(FetchExternal(RS));

        return RS;
    }

    public class ScriptResource {
        public string URL;
        public WWW Content;
        public DownloadState State;

        public enum DownloadState {
            pending, downloading, success, failed
        }
    }

    public void LoadScriptFrom(string URL) {
        StartCoroutine(LoadExternalScript(URL));
    }

    public void StartScript(string Content) {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Content);

        // The root's direct children, in document order, are the step candidates.
        StepList = doc.DocumentElement.ChildNodes;

        //Check For Options
        XmlNodeList Options = doc.GetElementsByTagName("option");
        if (Options != null) {
            foreach (XmlNode O in Options) {
                string Name = O.Attributes["name"].Value;
                Debug.Log("Processing Option: " + Name);
                if (Name == "lockcamera") {
                    FreezeCamera = true;
                }
                if (Name == "noreturn") {
                    ReturnCamera = true;
                }
            }
        }

        // Copied into a List so that for loops can insert their expansions right after themselves,
        // where the index loop visits them next.
        List<XmlNode> NodeList = new List<XmlNode>();
        foreach (XmlNode N in StepList) {
            NodeList.Add(N);
        }

        bool ManualFade = false;
        // Counts every visited node, including comments, options and expanded copies, so it always
        // equals i. Marker values are therefore positions in the expanded node list, not in Steps.
        int NCNo = -1;
        for (int i = 0; i < NodeList.Count; i++) {
            XmlNode N = NodeList[i];
            NCNo++;

            Type T = null;

            string NName = N.Name;
            switch (NName) {
                case "#comment":
                    continue;

                case "marker":
                    NName = N.Attributes["name"].Value;
                    Markers.Add(NName, NCNo);
                    continue;

                case "option":
                    string APar = N.Attributes["name"].Value;
                    if (APar == "manualfade") {
                        ManualFade = true;
                    }
                    continue;

                // Repeats each child for k from start to end inclusive, replacing %INDEX% in
                // attribute values with k. With start 1, end 2 and children a, b the order is a1,
                // b1, a2, b2. Only element names and attributes are copied.
                case "for":
                    try {
                        string Start = N.Attributes["start"].Value;
                        string End = N.Attributes["end"].Value;

                        try {
                            int S = int.Parse(Start);
                            int E = int.Parse(End);
                            int added = 1;
                            for (int k = S; k <= E; k++) {
                                foreach (XmlNode An in N.ChildNodes) {
                                    XmlNode AnX = doc.CreateElement(An.Name);
                                    foreach (XmlAttribute YA in An.Attributes) {
                                        XmlAttribute AA = doc.CreateAttribute(YA.Name);
                                        AA.Value = YA.Value.Replace("%INDEX%", k.ToString());
                                        AnX.Attributes.Append(AA);
                                    }
                                    NodeList.Insert(i + added, AnX);
                                    added++;
                                }
                            }
                        } catch (Exception E) {
                            Debug.Log("Unable to add 'for loop' item " + E.Message);
                        }
                        continue;
                    } catch {
                        //unable to parse for loop;
                        break;
                    }
            }

            try {
                // The element name is taken as a class name, then retried with a "script" prefix,
                // so <fadeto> resolves to scriptfadeto.
                T = Type.GetType(NName);
                if (T == null) {
                    T = Type.GetType("script" + NName);
                    if (T == null) {
                        Debug.LogError("Type Not Found: " + NName + " - Step Will Be Skipped");
                        continue;
                    }
                }
            } catch {
                continue;
            }

            if (T == null) {
                continue;
            }

            if (!typeof(ScriptStep).IsAssignableFrom(T) || T.IsAbstract) {
                Debug.LogError("Type Is Not A Script Step: " + NName + " - Step Will Be Skipped");
                continue;
            }

            object O = (ScriptStep)Activator.CreateInstance(T);

            // Attribute names match property names case-insensitively, and the raw attribute text
            // is assigned.
            PropertyInfo[] PI = T.GetProperties();
            foreach (PropertyInfo PIT in PI) {
                string Match = PIT.Name.ToLower();
                foreach (XmlAttribute PP in N.Attributes) {
                    if (PP.Name.ToLower() == Match) {
                        PIT.SetValue(O, PP.InnerText, null);
                        break;
                    }
                }
            }

            // Fields match the same way, with the text parsed by field type: timing="3" sets a
            // float Timing to 3. A parse failure leaves the field's default. The skipped names are
            // base step fields that attributes must not set.
            FieldInfo[] FI = T.GetFields();
            foreach (FieldInfo FIT in FI) {
                if (FIT.Name == "Persistent")
                    continue;
                if (FIT.Name == "Parent")
                    continue;
                if (FIT.Name == "Blocking")
                    continue;
                if (FIT.Name == "Complete")
                    continue;

                string Match = FIT.Name.ToLower();
                foreach (XmlAttribute PP in N.Attributes) {
                    if (PP.Name.ToLower() == Match) {
                        try {
                            switch (FIT.FieldType.Name) {
                                case "Single":
                                    FIT.SetValue(O, float.Parse(PP.InnerText));
                                    break;
                                case "Double":
                                    FIT.SetValue(O, double.Parse(PP.InnerText));
                                    break;
                                case "Int32":
                                    FIT.SetValue(O, int.Parse(PP.InnerText));
                                    break;
                                case "Boolean":
                                    FIT.SetValue(O, bool.Parse(PP.InnerText));
                                    break;
                                default:
                                    FIT.SetValue(O, PP.InnerText);
                                    break;
                            }
                        } catch {
                            //unable to set value;
                        }
                        break;
                    }
                }
            }

            Steps.Add((ScriptStep)O);
        }

        // Wraps the script: steps [a, b] become [FT, FF, a, b, FT, FF]. The same two instances run
        // twice, and Begin resets their start time each time.
        if (ManualFade == false) {
            scriptfadeto FT = new scriptfadeto();
            FT.Colour = "white";
            Steps.Insert(0, FT);

            scriptfadefrom FF = new scriptfadefrom();
            Steps.Insert(1, FF);

            Steps.Add(FT);
            Steps.Add(FF);
        }

        StartCoroutine(RunScript());
    }

    /// <summary>
    /// True while any step that outlived its Begin still reports running.
    /// </summary>
    public bool AnyWaiting() {
        foreach (ScriptStep SS in WaitingOn) {
            if (SS.State == ScriptStep.StepStyle.running) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Depth-first search: each child is tested before its own descendants, and those before later
    /// siblings. Transforms are walked directly, so inactive objects are found too.
    /// </summary>
    private GameObject GetChildByName(GameObject Par, string Name) {
        for (int i = 0; i < Par.transform.childCount; i++) {
            GameObject GO = Par.transform.GetChild(i).gameObject;
            if (GO.name == Name) {
                return GO;
            }
            GO = GetChildByName(GO, Name);
            if (GO != null) {
                return GO;
            }
        }
        return null;
    }

    /// <summary>
    /// Handles only "Base/Name". Name is searched at any depth under Base, and further segments are
    /// ignored: "Rig/Arm/Hand" searches for "Arm".
    /// </summary>
    public GameObject GetInactiveObjectByName(string Name) {
        string[] S = Name.Split('/');

        if (S.Length > 1) {
            GameObject Par = GetObjectByName(S[0]);
            if (Par != null) {
                return GetChildByName(Par, S[1]);
            } else {
                Debug.LogError("Unable To Find Base Object " + S[0]);
            }
        }
        return null;
    }

    /// <summary>
    /// "A/B/C" resolves A, then B anywhere beneath A, then C anywhere beneath B, and returns null
    /// at the first miss. A plain name is searched under FocusedObject first, then with
    /// GameObject.Find over the active scene.
    /// </summary>
    public GameObject GetObjectByName(string Name) {
        if (Name == null)
            return null;

        if (Name != string.Empty && Name[0] == '/') {
            return VEAssetHierarchy.Find(Name, null);
        }

        string[] S = Name.Split('/');

        if (S.Length > 1) {
            GameObject Par = GetObjectByName(S[0]);
            if (Par != null) {
                GameObject O = Par;
                for (int i = 1; i < S.Length; i++) {
                    O = GetChildByName(O, S[i]);
                    if (O == null) {
                        return null;
                    }
                }
                return O;
            } else {
                return null;
            }
        }

        if (FocusedObject == null) {
            return GameObject.Find(Name);
        } else {
            GameObject GO = GetChildByName(FocusedObject, Name);
            if (GO != null) {
                return GO;
            } else {
                return GameObject.Find(Name);
            }
        }
    }

    public bool Playing {
        get { return isPlaying; }
    }

    public GameObject Get(string Name) {
        GameObject GO = GetObjectByName(Name);
        if (GO == null) {
            GO = GetInactiveObjectByName(Name);
        }
        return GO;
    }

    /// <summary>
    /// Forces blocking and persistent steps to finished. RunScript then leaves its wait and goes on
    /// with the remaining steps.
    /// </summary>
    public void Stop() {
        foreach (ScriptStep S in Steps) {
            if (S.State == ScriptStep.StepStyle.blocking || S.State == ScriptStep.StepStyle.persistent) {
                S.OnFinish();
                S.State = ScriptStep.StepStyle.finished;
            }
        }
    }

    public static ScriptSystem2 Run(GameObject Home, string ScriptXML, string Flr = "") {
        ScriptSystem2 SS = (ScriptSystem2)Home.AddComponent<ScriptSystem2>();
        SS.SelfDestruct = true;
        SS.Folder = Flr;
        SS.StartScript(ScriptXML);
        return SS;
    }

    IEnumerator RunScript() {
        WaitingOn.Clear();
        isPlaying = true;
        if (UI == null) {
            UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        }

        //Run All Script Steps In Order
        for (int Step = 0; Step < Steps.Count; Step++) {
            ScriptStep Current = Steps[Step];
            // Parent is assigned here, just before Begin, so a step cannot use Parent earlier.
            Current.Parent = this;
            try {
                Current.State = ScriptStep.StepStyle.running;
                Current.Begin();
            } catch (Exception E) {
                try {
                    Current.Skip();
                    Current.OnFinish();
                } catch {

                }
                Current.State = ScriptStep.StepStyle.finished;
                Debug.LogWarning("Trouble Running Script: " + E.Message + " @ " + E.StackTrace);
            }

            if (Current.State != ScriptStep.StepStyle.finished) {
                WaitingOn.Add(Current);
            }

            //Wait Until It Is Finished If It Is Blocking
            while (Current.State == ScriptStep.StepStyle.blocking) {
                yield return 0;
            }
        }

        for (int Step = 0; Step < Steps.Count; Step++) {
            if (Steps[Step].State == ScriptStep.StepStyle.persistent) {
                try {
                    Steps[Step].Skip();
                    Steps[Step].OnFinish();
                } catch (Exception E) {
                    Debug.LogWarning("Trouble Finishing Script: " + E.Message);
                }
            }
        }

        //Clean Up
        for (int Step = Steps.Count - 1; Step >= 0; Step--) {
            try {
                Steps[Step].Cleanup();
            } catch (Exception E) {
                Debug.LogWarning("Trouble Cleaning Script: " + E.Message);
            }
        }

        isPlaying = false;
        // Waits one frame before removing the component.
        yield return 0;
        if (SelfDestruct) {
            Destroy(this);
        }
    }

    void Update() {
        //update waiting scripts
        foreach (ScriptStep S in WaitingOn) {
            if (S.State != ScriptStep.StepStyle.stopped && S.State != ScriptStep.StepStyle.finished) {
                S.OnUpdate();
            }
        }
    }
}
