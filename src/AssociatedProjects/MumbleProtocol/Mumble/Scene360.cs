/*
 * Shows 360-degree panoramas on a sphere, downloads each scene's image and XML description from
 * the configured server, and turns the XML's hotspot polygons into clickable meshes. PreloadScene
 * starts two coroutines that share the LoadingScene field. Whichever one finishes second calls
 * LoadScene, which parses the XML, builds the hotspots and then asks the server for asset details
 * to label them. Update drives scene changes through BlurControl states: a transition sets
 * LoadingNextScene and blurs in, the next scene is preloaded once fully blurred, and pending
 * look-at targets and route steps run once the view is clear again. GeneratePath fills Path from a
 * server route, and Update consumes it one node at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;




public class Scene360 : MonoBehaviour
{

    /// <summary>
    /// One polygonal region of a panorama. verts holds pan/tilt pairs in degrees from the XML,
    /// positions holds the raycast hit points built from them, and Indicator is the instantiated
    /// object that shows the region.
    /// </summary>
    public class HotSpot
    {
        public List<Vector2> verts;
        public GameObject Indicator;
        public string IDName;
        public bool IsLink;
        /// <summary>
        /// GenerateOutlines appends to this list. LoadFile creates fresh HotSpot objects on every
        /// load, so each build starts from an empty list.
        /// </summary>
        public List<Vector3> positions = new List<Vector3>();
        public string LinksTo = string.Empty;
    }

    [System.Serializable]
    public class Scene
    {
        public string Name;
        public int ARDIID;
        public string TextureName;
        public string SceneName;
        public Texture2D Tex;
        public string Content = string.Empty;
        /// <summary>
        /// Read from the pannorth viewing parameter in LoadFile; it stays 0 or keeps its earlier
        /// value when the XML has none.
        /// </summary>
        public float NorthOffset = 0.0f;
        public List<HotSpot> hotspots = new List<HotSpot>();
    }

    [System.Serializable]
    public class PathNode
    {
        public int LookAtAssetID;
        public int Scene = -1;
    }

    private Camera mainCam;
    private Ray ray;
    private RaycastHit rh;
    public GameObject SceneSphere;
    public LineRenderer LR;
    public GameObject Marker;
    public GameObject ObjectIndicator;
    public bool VRMode = false;
    public float MinIndicatorDistance = 2.0f;
    public BlurControl BlurManager;
    private int NextSceneAssetID = -1;
    /// <summary>
    /// True from the start of a transition until LoadScene finishes; while it is set, Update only
    /// waits for the Blurred state.
    /// </summary>
    private bool LoadingNextScene = false;
    /// <summary>
    /// Set once the next scene's preload has been started; Update uses it to run the deferred
    /// look-at after the blur clears, and then resets it.
    /// </summary>
    private bool ShowingNextScene = false;

    /// <summary>
    /// Target of a pending transition; Update passes it to PreloadScene once blurred and then nulls
    /// it.
    /// </summary>
    private Scene nextScene;
    private GameObject NextSceneTarget;
    /// <summary>
    /// Set from MoveToScene's Activate argument; LookAtAsset consumes it to open the asset's panel
    /// after turning.
    /// </summary>
    private bool ActivateOnLook = false;
    /// <summary>
    /// Set by DownloadAssetInfo when it ends, whether or not the request succeeded; Update waits on
    /// it before applying FirstAssetID.
    /// </summary>
    private bool InfoDownloadComplete;

    public bool AlertsEnabled = true;
    public AlertHandler AlertManager;

    public MouseMovement MouseMovementHandler;

    public GameObject LoadingIcon;

    /// <summary>
    /// Scene id where the route should end. CreatePath and RequestCamera communicate through it: -1
    /// means unset, and -2 comes from RequestCamera when the response had no scene. CreatePath
    /// resets it to -1 when done.
    /// </summary>
    private int EndScene = -1;

    public LayerMask LinkLayer;

    public List<Scene> Scenes;
    public GameObject SelectedObject;
    public Scene currentScene;

    /// <summary>
    /// An ARDIID, or an index into Scenes when UseFirstSceneElement is true; -1 means no initial
    /// scene. Update loads it once.
    /// </summary>
    public int FirstScene = -1;
    public bool UseFirstSceneElement = false;
    /// <summary>
    /// This object's rotation captured in Start; GenerateOutlines rotates the object to aim rays
    /// and restores it from this value.
    /// </summary>
    private Quaternion baseRot;
    /// <summary>
    /// Asset to face once the current transition finishes, or -1 if there is none.
    /// </summary>
    private int LookAtAssetID = -1;
    public int FirstAssetID = -1;
    /// <summary>
    /// x holds the tilt maximum and y the tilt minimum, as LoadFile fills them.
    /// </summary>
    private Vector2 TiltLimit = new Vector2(90, -90);
    private bool LoadedAny = false;
    /// <summary>
    /// Click-versus-drag threshold in pixels: a mouse release closer than this to the press
    /// position counts as a click. Update recomputes it from the screen area every frame.
    /// </summary>
    public float MoveCheck = 0.0f;
    public float MoveThreshold = 3.0f;
    /// <summary>
    /// Queue of route steps; Update takes Path[0] and removes it once the step has started.
    /// </summary>
    public List<PathNode> Path;

    public bool ExploringPath = false;
    private string IncomingPano = string.Empty;

    /// <summary>
    /// The scene the fetch coroutines write into. Both coroutines read this field when their
    /// download completes, not when they started.
    /// </summary>
    private Scene LoadingScene;
    /// <summary>
    /// North offset of the previously loaded scene, so LoadFile can nudge the camera by the
    /// difference between scenes.
    /// </summary>
    private float PreviousNorthOffset = 0.0f;
    public Material AssetMaterial;
    public Material NavMaterial;

    public enum SpecialCameraMode
    {
        none,
        normal,
        igloo,
        ggear,
        cardboard
    }

    /// <summary>
    /// When not none, this overrides CameraMode in Start; the --igloo command-line argument sets it
    /// to igloo.
    /// </summary>
    public SpecialCameraMode ForceCameraMode = SpecialCameraMode.none;
    public Camera DefaultCamera;
    public GameObject[] IglooCameras;
    public IglooFirstPersonController IglooController;
    public SpecialCameraMode CameraMode = SpecialCameraMode.normal;
    /// <summary>
    /// Mouse position recorded at button press, compared at release to tell a click from a drag.
    /// </summary>
    private Vector3 TotalShiftComp = Vector3.zero;

    /// <summary>
    /// Prepares the route list, the click threshold, the alert handler and the camera. In igloo
    /// mode it enables the igloo camera objects, disables the main camera and its audio listener,
    /// and points mainCam at an igloo camera.
    /// </summary>
    void Start()
    {
        if (Path == null)
            Path = new List<PathNode>();

        // Provisional value only; Update overwrites it every frame with a different divisor.
        MoveCheck = ((float)Screen.width * (float)Screen.height) / (MoveThreshold * 10000);

        if (AlertManager == null)
        {
            AlertManager = DataCore.GetCore().GetComponent<AlertHandler>();
        }
        mainCam = Camera.main;

        // Any command-line argument exactly equal to "--igloo" forces igloo mode, whatever the
        // inspector setting.
        foreach(string s in System.Environment.GetCommandLineArgs())
        {
            if(s == "--igloo")
            {
                ForceCameraMode = SpecialCameraMode.igloo;
            }
        }

        // Check Scene360 settings to see what hardware we're running on.
        if(ForceCameraMode != SpecialCameraMode.none)
        {
            CameraMode = ForceCameraMode;
        }

        // Now configure everything appropriately

        if (CameraMode == SpecialCameraMode.igloo)
        {
            // Enable the IGLOO gear
            foreach (GameObject o in IglooCameras)
            {
                o.SetActive(true);

            }
            mainCam.enabled = false;
            mainCam.gameObject.GetComponent<AudioListener>().enabled = false;
            
            // The loop keeps the last object in the array that has a Camera, so with several
            // cameras mainCam ends up as the last one. GenerateOutlines and the path code use
            // Camera.main rather than mainCam.
            foreach(GameObject o in IglooCameras)
            {
                Camera testCam = o.GetComponent<Camera>();
                if(testCam != null)
                {
                    mainCam = testCam;
                }
            }
        }

        

        baseRot = transform.rotation;
    }

    /// <summary>
    /// Starts a fetch for whatever is not yet cached. If both the image and the XML are already
    /// present, no coroutine runs and the scene loads right away. Otherwise the coroutine that
    /// completes second calls LoadScene. A failed download only logs an error, so LoadScene is not
    /// called for that scene.
    /// </summary>
    public void PreloadScene(Scene Sc)
    {
        LoadingScene = Sc;
        if (Sc.Tex == null)
        {
            StartCoroutine(FetchTexture(Sc.TextureName));
        }
        if (Sc.Content == string.Empty)
        {
            StartCoroutine(FetchPano(Sc.SceneName));
        }

        if (Sc.Tex != null && Sc.Content != string.Empty)
        {
            LoadScene(LoadingScene);
        }
    }

    IEnumerator FetchTexture(string tex)
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        string URLToUse = Srv.WebURL;
        int ps = URLToUse.IndexOf("/s/");
        if (ps != -1)
        {
            URLToUse = URLToUse.Substring(0, ps);
        }
        else
            URLToUse += "/s/default";

        Debug.Log("Downloading Texture from " + tex);
        WWW Fetcher = new WWW("http://" + URLToUse + tex);
        yield return Fetcher;
        Debug.Log("Got Image");
        if (string.IsNullOrEmpty(Fetcher.error))
        {
            // The texture is stored on the scene object, so a later PreloadScene for the same
            // scene skips this download.
            LoadingScene.Tex = Fetcher.texture;
            MeshRenderer SceneRdr = SceneSphere.GetComponent<MeshRenderer>();
            SceneRdr.material.SetTexture("_MainTex", LoadingScene.Tex);
            SceneRdr.enabled = true;
            // val is half the aspect ratio. A 4096x2048 image gives val 1, offset (0,1) and scale
            // (-1,1); a 4096x1024 image gives val 2, offset (0,0.5) and scale (-1,2). The negative
            // x scale mirrors the image horizontally.
            float val = (((float)LoadingScene.Tex.width / LoadingScene.Tex.height) / 2);
            SceneRdr.material.SetTextureOffset("_MainTex", new Vector3(0, 1.0f / val));
            SceneRdr.material.SetTextureScale("_MainTex", new Vector3(-1.0f, val));
            // The scene is built only if the XML has already arrived; otherwise FetchPano will
            // build it when it finishes.
            if (LoadingScene.Content != string.Empty)
            {
                LoadScene(LoadingScene);
            }
        }
        else
        {
            Debug.LogError("Couldn't access " + URLToUse + tex + " " + Fetcher.error);
        }
    }

    /// <summary>
    /// Uses the same base-URL rule as FetchTexture, stores the downloaded XML text on LoadingScene,
    /// and builds the scene if the image is already there.
    /// </summary>
    IEnumerator FetchPano(string tex)
    {

        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        string URLToUse = Srv.WebURL;
        int ps = URLToUse.IndexOf("/s/");
        if (ps != -1)
        {
            URLToUse = URLToUse.Substring(0, ps);
        }
        else
            URLToUse += "/s/default";

        Debug.Log("Downloading P2VF From " + tex);
        WWW Fetcher = new WWW("http://" + URLToUse + tex);
        yield return Fetcher;
        Debug.Log("Got Pano");
        if (string.IsNullOrEmpty(Fetcher.error))
        {
            LoadingScene.Content = Fetcher.text;
            if (LoadingScene.Tex != null)
            {
                LoadScene(LoadingScene);
            }
        }
        else
        {
            Debug.LogError("Couldn't access " + URLToUse + tex);
        }
    }

    /// <summary>
    /// Destroys the old scene's indicators and switches currentScene. It then parses the XML and
    /// builds the hotspots, applies the texture, starts the blur-out and ends the loading state.
    /// currentScene must be set before LoadFile, because LoadFile writes NorthOffset to
    /// currentScene and ConnectHotspotsToARDI iterates currentScene.hotspots.
    /// </summary>
    public void LoadScene(Scene newScene)
    {
        Debug.Log("Generating Scene");
        if (currentScene != null)
        {
            foreach (HotSpot HS in currentScene.hotspots)
            {
                Destroy(HS.Indicator);
            }
            // Cleared because the hotspots are rebuilt from Content on every load. A scene that is
            // not current therefore has an empty hotspot list.
            currentScene.hotspots.Clear();
        }
        currentScene = newScene;
        LoadFile(newScene);
        GenerateOutlines(newScene);

        // update the texture
        MeshRenderer SceneRdr = SceneSphere.GetComponent<MeshRenderer>();
        SceneRdr.material.SetTexture("_MainTex", currentScene.Tex);
        // Starts the reveal; Update's checks for the Clear state then run the deferred look-at and
        // route steps.
        BlurManager.State = BlurControl.BlurState.BlurOut;
        LoadingNextScene = false;

        if (AlertManager != null && AlertManager.enabled && AlertsEnabled)
        {
            AlertManager.GenerateAlerts();
        }
    }

    public void SetTexture(Scene newScene)
    {

    }

    /// <summary>
    /// Reads the first viewingparameter element's tilt min and max into TiltLimit. Each hotspot
    /// element becomes a HotSpot whose polygon vertices hold pan in x and tilt in y, with 0 for a
    /// missing value. The pannorth value is applied to the camera.
    /// </summary>
    public void LoadFile(Scene newScene)
    {
        string Content = newScene.Content;
        XmlDocument Doc = new XmlDocument();
        // Stops the parser from resolving external resources such as DTDs while loading the
        // server's XML.
        Doc.XmlResolver = null;
        Doc.LoadXml(Content);

        // Load any tilt limits
        XmlNodeList ViewingParams = Doc.GetElementsByTagName("viewingparameter");
        foreach (XmlNode Param in ViewingParams[0].ChildNodes)
        {
            if (Param.Name == "tilt")
            {
                foreach (XmlNode TiltMinMax in Param.ChildNodes)
                {
                    if (TiltMinMax.Name == "min")
                    {
                        TiltLimit.y  = float.Parse(TiltMinMax.InnerText);
                    }
                    if (TiltMinMax.Name == "max")
                    {
                        TiltLimit.x = float.Parse(TiltMinMax.InnerText);
                    }
                }
            }
        }


        XmlNodeList Hotspots = Doc.GetElementsByTagName("hotspot");
        newScene.hotspots = new List<HotSpot>();
        foreach (XmlNode HSNode in Hotspots)
        {
            HotSpot HS = new HotSpot();
            HS.verts = new List<Vector2>();
            foreach (XmlNode node in HSNode.ChildNodes)
            {
                // A url child marks the hotspot as a link; DownloadAssetInfo can later override
                // IsLink from the server's data.
                if (node.Name == "url")
                {
                    HS.IsLink = true;
                    HS.LinksTo = node.InnerText;

                }
                if (node.Name == "id")
                {
                    HS.IDName = node.InnerText;
                }
                if (node.Name == "polygon")
                {
                    foreach (XmlNode VertNode in node.ChildNodes)
                    {
                        if (VertNode.Name == "vertex")
                        {
                            Vector2 CartCoord = new Vector2();
                            foreach (XmlNode CoordType in VertNode.ChildNodes)
                            {
                                if (CoordType.Name == "pan")
                                {
                                    CartCoord.x = float.Parse(CoordType.InnerText);
                                }
                                if (CoordType.Name == "tilt")
                                {
                                    CartCoord.y = float.Parse(CoordType.InnerText);
                                }
                            }
                            HS.verts.Add(CartCoord);
                        }
                    }
                }
            }
            newScene.hotspots.Add(HS);
        }

        // Load the rotational offset
        XmlNodeList ViewingParamsA = Doc.GetElementsByTagName("viewingparameter");
        if (ViewingParamsA.Count > 0)
        {
            foreach (XmlNode Param in ViewingParamsA[0].ChildNodes)
            {
                if (Param.Name == "pannorth")
                {
                    currentScene.NorthOffset = float.Parse(Param.InnerText);
                    if (MouseMovementHandler != null)
                    {
                        MouseMovementHandler.NudgeCamera(PreviousNorthOffset - currentScene.NorthOffset);
                    }
                }
            }
        }
        
        // Recorded even when the XML had no pannorth, in which case the scene's stored offset is
        // carried forward.
        PreviousNorthOffset = currentScene.NorthOffset;
    }


    /// <summary>
    /// For each hotspot, this instantiates the indicator template, traces the polygon by raycasting
    /// from this object at each vertex's pan and tilt, places the label at the mean hit point, and
    /// builds a collider mesh for clicks. All indicators start hidden; DownloadAssetInfo reveals
    /// the ones the server knows.
    /// </summary>
    public void GenerateOutlines(Scene scene)
    {
        transform.rotation = baseRot;
        Transform CamTransform = Camera.main.transform;

        foreach (HotSpot HS in scene.hotspots)
        {
            Debug.Log("Creating Hotspot " + HS.IDName);
            HS.Indicator = Instantiate(ObjectIndicator) as GameObject;
            HS.Indicator.SetActive(true);
            // One more point than there are vertices, to match the closing point added to
            // positions below.
            HS.Indicator.GetComponent<LineRenderer>().positionCount = HS.verts.Count + 1;
            HS.Indicator.GetComponentInChildren<TextMesh>().text = HS.IDName;
            if (HS.IsLink)
            {
                // Layer 8 is set only for hotspots the XML marks with a url.
                HS.Indicator.layer = 8;
            }
            foreach (Vector2 Coord in HS.verts)
            {
                // Each vertex aims the object from baseRot: a tilt of 10 and pan of 30 rotate it
                // -10 degrees about x and 30 degrees about y, then a ray goes along its forward.
                // Only rays that hit add a position.
                transform.rotation = baseRot;
                transform.Rotate(-Coord.y, Coord.x, 0);
                ray.origin = transform.position;
                ray.direction = transform.forward;
                if (Physics.Raycast(ray, out rh))
                {
                    HS.positions.Add(rh.point);
                }
            }
            // Link last vert to first vert
            
            HS.positions.Add(HS.positions[0]);

            HS.Indicator.transform.position = Vector3.zero;
            Transform IndicatorChild = HS.Indicator.transform.GetChild(0);
            // Component-wise mean of the hit points including the repeat. With hits x = 0, 2, 2, 0
            // plus the repeated 0, the mean x is 4/5 = 0.8, not 1.
            Vector3 pos = GetMeanVector(HS.positions.ToArray());
            IndicatorChild.position = new Vector3(-pos.x, pos.y, pos.z);
            IndicatorChild.LookAt(transform);
            // Pulls the label 2.5 units toward the world origin along its own direction; a label
            // at (0,0,10) moves to (0,0,7.5).
            IndicatorChild.position = IndicatorChild.position - (IndicatorChild.position.normalized * 2.5F);

            HS.Indicator.GetComponent<LineRenderer>().enabled = false;

            // Each vertex becomes the point (0,0,4.5) rotated by Euler(-tilt,-pan,0), so the mesh
            // lies on a sphere of radius 4.5 around the origin. The triangle indices come from the
            // 2D pan/tilt polygon. Any exception here is swallowed, leaving the indicator without
            // a working mesh.
            try
            {
                GameObject o = HS.Indicator;
                o.name = HS.IDName;
                MeshFilter filter = o.AddComponent<MeshFilter>();
                MeshRenderer renderer = o.AddComponent<MeshRenderer>();
                MeshCollider collider = o.AddComponent<MeshCollider>();
                Triangulator T = new Triangulator(HS.verts.ToArray());
                Mesh M = new Mesh();
                M.name = HS.IDName + " Generated";
                List<Vector3> Vertices = new List<Vector3>();
                foreach (Vector2 Coord in HS.verts)
                {
                    Vector3 Vert = new Vector3(0, 0, 4.5F);
                    Matrix4x4 Rot = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(-Coord.y, -Coord.x, 0), new Vector3(1, 1, 1));
                    Vertices.Add(Rot.MultiplyPoint(Vert));
                }
                M.SetVertices(Vertices);
                int[] tris = T.Triangulate();

             
                // Set triangle winding order
                for (int i = 0; i < tris.Length; i += 3)
                {
                    Plane plane = new Plane(Vertices[tris[i]], Vertices[tris[i + 1]], Vertices[tris[i + 2]]);
                    float val = plane.GetDistanceToPoint(CamTransform.position);
                    if (val < 0)
                    {
                        int temp = tris[i + 2];
                        tris[i + 2] = tris[i + 1];
                        tris[i + 1] = temp;
                    }
                }
                M.SetTriangles(tris, 0);


                M.RecalculateBounds();
                M.RecalculateNormals();
                M.RecalculateTangents();

                filter.sharedMesh = M;
                collider.sharedMesh = M;
                // Non-convex, so the collider follows the concave polygon exactly, and the hover
                // and click raycasts in Update only hit inside it.
                collider.convex = false;

                // The default look. DownloadAssetInfo swaps in NavMaterial for assets the server
                // marks as scenes.
                renderer.material = AssetMaterial;
            }
            catch
            {
            }

            // The Indicator component must be on the template's root, or this throws. The title
            // stays hidden until hover, and the whole object stays hidden until the server
            // confirms the id.
            Indicator IND = HS.Indicator.GetComponent<Indicator>();
            IND.Title.SetActive(false);
            IND.Background.SetActive(false);
            IND.IsLink = HS.IsLink;
            IND.LinksTo = HS.LinksTo;
            HS.Indicator.SetActive(false);
            GameObject IndicatorSpot = HS.Indicator.transform.GetChild(0).gameObject;
            // A label nearer than MinIndicatorDistance is pushed out along the camera-to-label
            // line to exactly that distance. With the camera at the origin, the label at (0,0,1)
            // and a minimum of 2, it ends at (0,0,2).
            if (Vector3.Distance(Camera.main.transform.position, IndicatorSpot.transform.position) < MinIndicatorDistance)
            {
                Vector3 Direction = Camera.main.transform.position - IndicatorSpot.transform.position;
                Direction.Normalize();
                IndicatorSpot.transform.position = Camera.main.transform.position + ((-Direction) * MinIndicatorDistance);
            }
        }
        ConnectHotspotsToARDI();
        transform.rotation = baseRot;
    }

    /// <summary>
    /// Joins every hotspot id into a comma-separated list for DownloadAssetInfo. Numeric ids are
    /// re-formatted through int.Parse, so "007" is sent as "7"; non-numeric ids are sent unchanged.
    /// With no hotspots an empty list is still requested.
    /// </summary>
    public void ConnectHotspotsToARDI()
    {
        StringBuilder IDList = new StringBuilder();
        foreach (HotSpot HS in currentScene.hotspots)
        {
            try
            {
                
                int IDValue = int.Parse(HS.IDName);
                if (IDList.Length != 0)
                    IDList.Append(",");
                IDList.Append(IDValue.ToString());

            }
            catch
            {
                
                if (IDList.Length != 0)
                    IDList.Append(",");
                IDList.Append(HS.IDName);
            }
        }
        StartCoroutine(DownloadAssetInfo(IDList.ToString()));
    }

    /// <summary>
    /// Shows the loading icon, which CreatePath hides when it finishes, whether the route succeeded
    /// or failed.
    /// </summary>
    public void GeneratePath(int TargetAsset, int StartScene)
    {
        if (LoadingIcon != null)
            LoadingIcon.SetActive(true);

        StartCoroutine(CreatePath(TargetAsset, StartScene));
    }

    /// <summary>
    /// Finds the end scene first. If the target is a known scene's ARDIID, it is the end; otherwise
    /// RequestCamera asks the server which scene shows it, and -2 counts as failure. Then the route
    /// is requested and turned into steps.
    /// </summary>
    IEnumerator CreatePath(int TargetAsset, int StartScene)
    {
        //Open search URL
        string WebServer = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        string RequestString = "http://" + WebServer + "/asset/route?from=" + StartScene + "&to=" + EndScene + "&format=xml";
        bool Failed = false;

        bool TargetIsScene = false;
        foreach (Scene S in Scenes)
        {
            if (TargetAsset == S.ARDIID)
                TargetIsScene = true;
        }

        if (!TargetIsScene)
        {
            // This might be an image, we don't know, we need to ask AR2D
            // where this image is/
            EndScene = -1;
            Coroutine R = StartCoroutine(RequestCamera(TargetAsset));

            yield return R;

            // RequestCamera has no return value, so its result is read from EndScene after the
            // yield completes.
            if (EndScene == -2)
            {
                Failed = true;
                EndScene = -1;
            }
        }
        else
        {
            EndScene = TargetAsset;
        }
        if (!Failed)
        {

            WWWForm WebForm = new WWWForm();
            WebForm.AddField("from", StartScene.ToString());
            WebForm.AddField("to", EndScene.ToString());

            RequestString = "http://" + WebServer + "/api/360/route";
            WWW Fetcher = new WWW(RequestString, WebForm);
            yield return Fetcher;
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            
            Doc.LoadXml(Fetcher.text);
            XmlNodeList Lst = Doc.GetElementsByTagName("point");

            Debug.Log("PathNodes received: " + Fetcher.text);

            // The old route is dropped only after the server has answered.
            Path.Clear();



            // Each point whose id differs from the current scene becomes a step that stays in the
            // current scene and faces the next scene's link, then advances. Start 5, end 9 and
            // points 5,7,9 give (scene 5, look 7), (scene 7, look 9), and the final node adds
            // (scene 9, target).
            int CurrentSceneID = StartScene;
            foreach (XmlNode Nd in Lst)
            {

                PathNode PN = new PathNode();
                if (CurrentSceneID != EndScene)
                {
                    string id = Nd.Attributes["id"].Value;

                    // Points with non-numeric ids are skipped.
                    try
                    {
                        int IDValue = int.Parse(id);
                        if (IDValue != CurrentSceneID)
                        {
                            PN.LookAtAssetID = IDValue;
                            PN.Scene = CurrentSceneID;
                            CurrentSceneID = IDValue;
                            Path.Add(PN);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // A route that never reaches EndScene counts as failure, and the partial path is
            // cleared.
            if (CurrentSceneID != EndScene)
            {
                Failed = true;
            }

            if (!Failed)
            {
                PathNode FinalNode = new PathNode();
                FinalNode.Scene = CurrentSceneID;
                // When the target is a scene, nothing is faced after arriving; otherwise the final
                // step faces the target asset.
                if (!TargetIsScene)
                {
                    FinalNode.LookAtAssetID = TargetAsset;
                }
                else
                    FinalNode.LookAtAssetID = -1;
                Path.Add(FinalNode);
                if (Path.Count > 0)
                {
                    ExploringPath = true;
                }
            }
            else
            {
                Path.Clear();
                Debug.LogError("Error: Failed to generate path from Scene:" + StartScene +" to asset:" + TargetAsset);
            }
        }
        EndScene = -1;
        if (LoadingIcon != null)
            LoadingIcon.SetActive(false);
    }



    /// <summary>
    /// Posts the query "#" + id and reads the id child of the first scene element in the response.
    /// With no scene element, the result is -2; a non-numeric id leaves it at -1. The result goes
    /// to EndScene for CreatePath to read.
    /// </summary>
    IEnumerator RequestCamera(int ID)
    {
        int TargetScene = -1;
        Debug.Log("SelectAsset Recieved: " + ID);
        string WebServer = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
        WWWForm WebForm = new WWWForm();
        WebForm.AddField("query", "#" + ID.ToString());
        WebForm.AddField("version", "2");
        WWW Fetcher = new WWW("http://" + WebServer + "/api/360/camerasearch", WebForm);
        yield return Fetcher;
        XmlDocument Doc = new XmlDocument();
        Doc.XmlResolver = null;
        Doc.LoadXml(Fetcher.text);
        XmlNodeList Lst = Doc.GetElementsByTagName("scene");
        string SceneID = "-2";

        foreach (XmlNode Nd in Lst)
        {

            foreach (XmlNode Cur in Nd.ChildNodes)
            {
                if (Cur.Name == "id")
                {
                    SceneID = Cur.InnerText;
                }
            }
            break;
        }

        try
        {
            TargetScene = int.Parse(SceneID);
        }
        catch
        {

        }
        EndScene = TargetScene;
    }

    /// <summary>
    /// Each asset element's lookup attribute is matched against a hotspot's IDName; only the first
    /// match is updated. The id attribute becomes the indicator's ARDIID, and the element's text
    /// becomes its label and object name. A scene attribute makes it a link drawn with NavMaterial.
    /// Unmatched hotspots stay hidden.
    /// </summary>
    IEnumerator DownloadAssetInfo(string ids)
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        // This URL is only logged; the request actually sends the id list as a POST field.
        string TempURL = "http://" + Srv.WebURL + "/api/360/assets?idlist=" + ids;
        Debug.Log("Requesting IDs: " + TempURL);
        WWWForm WebForm = new WWWForm();
        WebForm.AddField("idlist", ids);
        WWW Fetcher = new WWW("http://" + Srv.WebURL + "/api/360/assets", WebForm);
        yield return Fetcher;

        if (string.IsNullOrEmpty(Fetcher.error))
        {
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            Doc.LoadXml(Fetcher.text);
            XmlNodeList Lst = Doc.GetElementsByTagName("asset");

            foreach (XmlNode Nd in Lst)
            {

                string idval = Nd.Attributes["lookup"].Value;
                string id = Nd.Attributes["id"].Value;
                int ID = int.Parse(id);

                string Content = Nd.InnerText;
                bool isScene = false;

                if (Nd.Attributes != null && Nd.Attributes.GetNamedItem("scene") != null)
                {
                    isScene = true;
                }

                foreach (HotSpot HS in currentScene.hotspots)
                {
                    if (HS.IDName == idval)
                    {
                        HS.Indicator.SetActive(true);
                        Indicator IND = HS.Indicator.GetComponent<Indicator>();
                        HS.Indicator.name = Content;
                        IND.IDName.text = Content;
                        if (isScene)
                        {
                            HS.IsLink = true;
                            HS.Indicator.GetComponent<MeshRenderer>().material = NavMaterial;
                            IND.IsLink = true;

                        }
                        else
                        {
                           
                            HS.IsLink = false;
                            IND.IsLink = false;
                        }
                        IND.ARDIID = ID;
                        break;
                    }
                }



            }
        }
        else
        {
            Debug.LogError("Failed To Download: " + Fetcher.error);
        }
        // Set even after a failed request, so a waiting FirstAssetID is still processed.
        InfoDownloadComplete = true;
    }

    /// <summary>
    /// Component-wise average of the points; an empty array gives the zero vector.
    /// </summary>
    private Vector3 GetMeanVector(Vector3[] positions)
    {
        if (positions.Length == 0)
            return Vector3.zero;
        float x = 0f;
        float y = 0f;
        float z = 0f;
        foreach (Vector3 pos in positions)
        {
            x += pos.x;
            y += pos.y;
            z += pos.z;
        }
        return new Vector3(x / positions.Length, y / positions.Length, z / positions.Length);
    }

    /// <summary>
    /// Returns the indicator object whose root Indicator has the given ARDIID, or null if none
    /// does.
    /// </summary>
    public GameObject FindAssetInScene(int ARDIID)
    {
        foreach (HotSpot HS in currentScene.hotspots)
        {
            Indicator IND = HS.Indicator.GetComponent<Indicator>();
            if (IND != null && IND.ARDIID == ARDIID)
            {
                return IND.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the indicator for the asset, computes the rotation from this object toward the
    /// indicator's first child (the label) and hands it to MouseMovementHandler for an animated
    /// turn. It returns silently when no scene is loaded or nothing matches, and ActivateOnLook
    /// then stays set.
    /// </summary>
    public void LookAtAsset(int ARDIID)
    {
        GameObject AssetObj = null;
        if (currentScene == null)
            return;
        foreach (HotSpot HS in currentScene.hotspots)
        {
            Indicator IND = HS.Indicator.GetComponentInChildren<Indicator>();
            if (IND != null && IND.ARDIID == ARDIID)
            {
                AssetObj = IND.gameObject;
                break;
            }
        }

        if (AssetObj == null)
            return;
        
        LookAtAssetID = ARDIID;
        Quaternion Dest = Quaternion.LookRotation(AssetObj.transform.GetChild(0).position - transform.position, Vector3.up);
        MouseMovementHandler.RotateTo(Dest);
        MouseMovementHandler.Rotating = true;
        if (ActivateOnLook)
        {
            ActivateAsset(ARDIID);
            ActivateOnLook = false;
        }
    }

    /// <summary>
    /// Within the current scene, an asset argument only turns the view. Any other target starts a
    /// transition: the blur centre is taken from the link under the screen centre, indicators are
    /// hidden, the asset is kept for after loading, and the blur starts. The asset lookup in
    /// t.hotspots can only match when t is the current scene, because other scenes keep no built
    /// hotspots.
    /// </summary>
    public void MoveToScene(int SceneID, int AssetID = -1, bool Activate = false)
    {
        Scene t = Scenes.Find(x => x.ARDIID == SceneID);
        
        if (t != null)
        {
            nextScene = t;
            if (AssetID != -1)
            {

                foreach (HotSpot HS in t.hotspots)
                {
                    Indicator IND = HS.Indicator.GetComponentInChildren<Indicator>();
                    if (IND.ARDIID == AssetID)
                    {
                        NextSceneTarget = HS.Indicator;
                        ActivateOnLook = Activate;
                        break;
                    }                    
                }
            }

            if (currentScene.ARDIID == SceneID && AssetID != -1)
            {
                LookAtAsset(AssetID);
              
            }
            else
            {                
                RaycastHit R;
                Ray RY = new Ray();
                RY.origin = Camera.main.transform.position;
                RY.direction = Camera.main.transform.forward;
                if (Physics.Raycast(RY, out R, Mathf.Infinity, LinkLayer))
                {
                    BlurManager.TransitionOffset = R.collider.bounds.center;                
                }


                DeactivateAllIndicators();
                LoadingNextScene = true;
                LookAtAssetID = AssetID;
                BlurManager.State = BlurControl.BlurState.BlurIn;
            }
            
        }
        else
        {
            Debug.LogError("Error: Scene with ARDIID: " + SceneID + " not found");
        }
    } 

    /// <summary>
    /// Hides every indicator of the current scene; the next LoadScene destroys them.
    /// </summary>
    public void DeactivateAllIndicators()
    {
        foreach (HotSpot HS in currentScene.hotspots)
        {
            HS.Indicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens the asset's AR2DElement panel: it sets the id, enables the component and its object,
    /// and refreshes it unless the panel is already open. An unknown id does nothing.
    /// </summary>
    public void ActivateAsset(int ARDIID)
    {
        GameObject AssetObj = null;
        foreach (HotSpot HS in currentScene.hotspots)
        {
            Indicator IND = HS.Indicator.GetComponentInChildren<Indicator>();
            if (IND != null && IND.ARDIID == ARDIID)
            {
                AssetObj = HS.Indicator.gameObject;
                break;
            }
        }

        if (AssetObj != null)
        {
            AR2DElement AR2D = AssetObj.GetComponentInChildren<AR2DElement>();
            AR2D.ActiveARDIID = ARDIID;
            AR2D.enabled = true;
            if (!AR2D.gameObject.activeSelf)
                AR2D.gameObject.SetActive(true);
            if (!AR2D.IsOpen)
                AR2D.Refresh();
        }
    }
    
    
    void Update()
    {

        // For example, 1920x1080 with a threshold of 3 gives 2073600 / 300000 ≈ 6.9 pixels.
        MoveCheck = ((float)Screen.width * (float)Screen.height) / (MoveThreshold * 100000); 

        if (Input.GetKeyDown(KeyCode.F12))
        {
            ScreenCapture.CaptureScreenshot("Screenshot.png");
        }

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        // Waits for the asset download so the indicators already carry their ARDIIDs when matched.
        if(FirstAssetID != -1)
        {
            if(InfoDownloadComplete)
            {
                LookAtAsset(FirstAssetID);
                FirstAssetID = -1;
            }
        }

        // Phase one of a transition: once fully blurred, start loading the next scene. LoadScene
        // later clears LoadingNextScene and starts the blur-out.
        if (LoadingNextScene)
        {
            if (BlurManager.State == BlurControl.BlurState.Blurred)
            {
                if (nextScene != null)
                    PreloadScene(nextScene);
                nextScene = null;
                ShowingNextScene = true;
            }
        }
        else
        {
            // Phase two: once clear after a transition, turn to the pending asset once and skip
            // the rest of this frame.
            if (BlurManager.State == BlurControl.BlurState.Clear && ShowingNextScene)
            {
                if (LookAtAssetID != -1)
                {
                    LookAtAsset(LookAtAssetID);
                    LookAtAssetID = -1;
                }
                ShowingNextScene = false;
                return;
            }
            else
            {
                // A pending asset with no transition in progress snaps the camera straight at it
                // instead of rotating smoothly.
                if (LookAtAssetID != -1)
                {
                    if (BlurManager.State == BlurControl.BlurState.Clear)
                    {
                        GameObject AssetObj = null;
                        foreach (HotSpot HS in currentScene.hotspots)
                        {
                            Indicator IND = HS.Indicator.GetComponent<Indicator>();
                            if (IND != null && IND.ARDIID == LookAtAssetID)
                            {
                                AssetObj = IND.gameObject;
                                break;
                            }
                        }
                        if (AssetObj != null)
                        {
                            mainCam.transform.LookAt(AssetObj.transform);
                        }
                        LookAtAssetID = -1;
                    }
                }

                // Route steps run only when the view is clear and no rotation is in progress, so
                // each step waits for the previous turn or scene change. User movement is locked
                // until the route is empty.
                if (ExploringPath)
                {
                    if (BlurManager.State == BlurControl.BlurState.Clear)
                    {
                        if (!MouseMovementHandler.Rotating)
                        {
                            if (Path.Count > 0)
                            {
                                PathNode Node = Path[0];
                                RaycastHit R;
                                Ray RY = new Ray();
                                RY.origin = Camera.main.transform.position;
                                RY.direction = Camera.main.transform.forward;
                                if (Physics.Raycast(RY, out R, Mathf.Infinity, LinkLayer))
                                {
                                    BlurManager.TransitionOffset = R.collider.bounds.center;
                                }
                                MoveToScene(Node.Scene, Node.LookAtAssetID);
                                Path.Remove(Node);
                                MouseMovementHandler.LockMovement = true;
                            }
                            else
                            {
                                ExploringPath = false;
                                MouseMovementHandler.LockMovement = false;
                            }
                        }
                    }
                }
            }




            // If first scene hasnt been loaded..
            if (LoadedAny == false)
            {
                // FirstScene is an index when UseFirstSceneElement is set, and an ARDIID
                // otherwise; LoadedAny makes this run only once.
                if (FirstScene != -1)
                {
                    Scene S = null;
                    if (UseFirstSceneElement)
                    {
                        S = Scenes[FirstScene];
                        UseFirstSceneElement = false;
                    }
                    else
                    {
                        foreach (Scene Sc in Scenes)
                        {
                            if (FirstScene == Sc.ARDIID)
                            {
                                S = Sc;
                                break;
                            }
                        }
                    }
                    PreloadScene(S);

                    Debug.Log("Loading Scene: " + FirstScene);
                    LoadedAny = true;
                }
            }
            // Hover and click handling is skipped while the pointer is over UI.
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                // The ray comes from this object's gaze in VR mode, from the controller's forward
                // in igloo mode, and from the mouse otherwise.
                if (VRMode)
                {
                    ray = new Ray(transform.position, transform.forward);
                }
                else if (CameraMode == SpecialCameraMode.igloo)
                {
                    ray = new Ray(IglooController.transform.position, IglooController.transform.forward);
                }
                else
                {
                    ray = mainCam.ScreenPointToRay(Input.mousePosition);
                }

                if (Physics.Raycast(ray, out rh, Mathf.Infinity))
                {
                    Indicator I = rh.collider.gameObject.GetComponent<Indicator>();
                    AROverlayInstance RH = null;
                    // A hit whose indicator has an AROverlayInstance child hides the previous
                    // title but leaves SelectedObject unchanged.
                    if (I != null && I.gameObject != null)
                    {
                        RH = I.gameObject.GetComponentInChildren<AROverlayInstance>();
                    }
                    if (SelectedObject != null)
                    {
                        Indicator Ind = SelectedObject.GetComponent<Indicator>();
                        Ind.Title.SetActive(false);
                        Ind.Background.SetActive(false);
                    }
                    if (RH == null)
                    {
                        if (I != null)
                        {
                            I.Title.SetActive(true);
                            I.Background.SetActive(true);
                            SelectedObject = rh.collider.gameObject;

                        }
                        else
                        {
                            SelectedObject = null;
                        }
                    }


                    

                }
                else
                {
                    if (SelectedObject != null)
                    {
                        SelectedObject.GetComponent<Indicator>().Title.SetActive(false);
                        SelectedObject.GetComponent<Indicator>().Background.SetActive(false);
                    }
                    SelectedObject = null;
                }

                if (Input.GetMouseButtonDown(0))
                {
                    // The press position is stored so the release can tell a click from a drag.
                    TotalShiftComp = Input.mousePosition;
                    if (VRMode)
                    {
                        ray = new Ray(transform.position, transform.forward);
                    }
                    else if (CameraMode == SpecialCameraMode.igloo)
                    {
                        ray = new Ray(IglooController.transform.position, IglooController.transform.forward);
                    }
                    else
                    {
                        ray = mainCam.ScreenPointToRay(Input.mousePosition);
                    }

                    if (Physics.Raycast(ray, out rh, Mathf.Infinity))
                    {
                        Indicator I = rh.collider.gameObject.GetComponent<Indicator>();
                        

                        if (SelectedObject != null)
                        {
                            Indicator Ind = SelectedObject.GetComponent<Indicator>();
                            Ind.Title.SetActive(false);
                            Ind.Background.SetActive(false);
                        }
                        if (I != null)
                        {
                          
                            
                            I.Title.SetActive(true);
                            I.Background.SetActive(true);
                            SelectedObject = rh.collider.gameObject;
                        }
                        else
                        {
                            SelectedObject = null;
                        }
                    }
                    else
                    {

                        if (SelectedObject != null)
                        {
                            SelectedObject.GetComponent<Indicator>().Title.SetActive(false);
                            SelectedObject.GetComponent<Indicator>().Background.SetActive(false);
                        }
                        SelectedObject = null;

                    }
                }

                if (Input.GetMouseButtonUp(0))
                {
                  
                    // A release within MoveCheck pixels of the press counts as a click. With a
                    // threshold of about 6.9, a 4-pixel move clicks and a 20-pixel drag is
                    // ignored.
                    if ((Input.mousePosition - TotalShiftComp).magnitude < MoveCheck)
                    {
                        if (SelectedObject != null)
                        {

                            Indicator I = SelectedObject.GetComponent<Indicator>();
                            if (I != null && I.IsLink == true)
                            {
                               
                                nextScene = null;
                                // The link goes to the scene whose ARDIID equals the indicator's.
                                // If none matches, nothing happens.
                                foreach (Scene Sc in Scenes)
                                {
                                    if (Sc.ARDIID == I.ARDIID)
                                    {
                                        nextScene = Sc;
                                        break;
                                    }
                                }

                                if (nextScene != null)
                                {
                                    LoadingNextScene = true;
                                    BlurManager.State = BlurControl.BlurState.BlurIn;
                                    // The blur expands from the centre of the clicked hotspot's
                                    // collider.
                                    BlurManager.TransitionOffset = rh.collider.bounds.center;
                                }

                            }
                            else
                            {
                                // Non-link hotspots open their asset panel; an ARDIID of 0 is
                                // skipped.
                                if (I != null && I.ARDIID != 0)
                                {
                                    AR2DElement AR2D = SelectedObject.GetComponentInChildren<AR2DElement>();
                                    AR2D.ActiveARDIID = I.ARDIID;
                                    AR2D.enabled = true;
                                    if (!AR2D.gameObject.activeSelf)
                                        AR2D.gameObject.SetActive(true);
                                    if (!AR2D.IsOpen)
                                        AR2D.Refresh();
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
