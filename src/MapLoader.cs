using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.IO;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// This class is responsible for:
/// Downloading the list of maps for the Ardi Project
/// Downloading the map texture for the currently selected map
/// Placing the asset markers on the map
/// Allowing the map to be dragged around by the user
/// Allowing the map to be zoomed via various mechanisms
/// </summary>
public class MapLoader : MonoBehaviour
{
    /// <summary>
    /// The panel shown while data is loading
    /// </summary>
    public GameObject LoadingPanel;

    /// <summary>
    /// The actual map image component
    /// </summary>
    public Image MapPanel;

    /// <summary>
    /// Internal flag saying the list is loading
    /// </summary>
    bool MainMapLoading = false;

    /// <summary>
    /// Internal flag saying the list loaded
    /// </summary>
    bool MainMapLoaded = false;

    /// <summary>
    /// Internal flag saying the map is loading
    /// </summary>
    bool ActiveMapLoading = false;

    /// <summary>
    /// Internal flag saying the map is loaded
    /// </summary>
    bool ActiveMapLoaded = false;

    /// <summary>
    /// The currently used AR-DI Asset ID
    /// </summary>
    public int AssetID = 8;
    /// <summary>
    /// Both defaults are replaced from ARDIServer.WebURL in LoadMapSet.
    /// </summary>
    string TmpServer = "localhost/s/exper";
    string BaseServer = "localhost";

    /// <summary>
    /// -1 means no close is pending, as it does for MapTransTimer and SlideIntoPlace.
    /// </summary>
    float ClosingTimer = -1.0f;

    /// <summary>
    /// Close the map dialog
    /// </summary>
    public void Close()
    {
        ClosingTimer = Time.time;
        gameObject.GetComponent<Animator>().enabled = true;

        Animator A = gameObject.GetComponent<Animator>();
        A.SetBool("Closed", true);
    }

    /// <summary>
    /// This coroutine loads the list of maps for the specified asset ID
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadMapSet()
    {
        ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer> ();
        TmpServer = Svr.WebURL;
        BaseServer = TmpServer;

        // Map src paths are appended to the host alone. Example: "localhost/s/exper" becomes
        // "localhost".
        int ps = BaseServer.IndexOf ('/');
        if (ps != -1) {
            BaseServer = BaseServer.Substring (0, ps);
        }


        // Ask for the default maps
        int ID = 0;

        MainMapLoading = true;
        // http://localhost/s/exper/api/getmaps?id=8

        string url = TmpServer + "/api/getmaps?id=" + AssetID.ToString();
        if (ID > 0)
        {
            url = url + "&asset=" + ID;
        }
        // The scheme is added only when "http" appears nowhere in the URL.
        if (url.IndexOf("http") == -1)
        {
            url = "http://" + url;
        }
        Debug.Log("Requesting Maps From " + url);

        WWW query = new WWW(url);
        yield return query;
        if (!string.IsNullOrEmpty(query.error))
        {
            // Server Not Responding. It may be we are not on the configured network
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Unable To Load Maps";
            yield break;
        }

        CompleteMapSet(query.text);
        yield break;
    }

    /// <summary>
    /// When the load is complete, the map set is unpacked and processed.
    /// </summary>
    /// <param name="S"></param>
    void CompleteMapSet(string S)
    {
        Debug.Log(S);

        XmlDocument Document = new XmlDocument();
        try
        {
            Document.LoadXml(S);
            XmlNodeList NL = Document.GetElementsByTagName("bounds");
            // The server gives the minimum corner and size, but Bounds takes a centre. Example:
            // minx 10, width 100 gives centre x 60.
            Vector3 Center = new Vector3(float.Parse(NL[0].Attributes["minx"].Value), float.Parse(NL[0].Attributes["miny"].Value), 0);
            Vector3 Extents = new Vector3(float.Parse(NL[0].Attributes["width"].Value), float.Parse(NL[0].Attributes["height"].Value), 0);

            Center = new Vector3(Center.x + Extents.x / 2.0f, Center.y + Extents.y / 2.0f, 0);

            Bnds = new Bounds(Center, Extents);

            int indx = 0;
            NL = Document.GetElementsByTagName("map");
            foreach (XmlNode Node in NL)
            {
                LoadedMap LM = new LoadedMap();
                LM.Name = Node.Attributes["name"].Value;
                LM.File = Node.Attributes["src"].Value;

                // Any non-empty "current" attribute selects that map; a later one overrides an
                // earlier one.
                XmlNode current = Node.Attributes.GetNamedItem("current");
                if (current != null)
                {
                    if (current.Value != string.Empty)
                    {
                        CurrentMap = LM;
                        LevelNumber = indx;
                        MapTransDest = LevelNumber;
                    }
                }

                Maps.Add(LM);
                indx++;
            }

            NL = Document.GetElementsByTagName("asset");
            foreach (XmlNode Node in NL)
            {
                MapAsset MA = new MapAsset();
                MA.Name = Node.Attributes["name"].Value;
                MA.ID = int.Parse(Node.Attributes["id"].Value);
                MA.Position = new Vector2(float.Parse(Node.Attributes["x"].Value), float.Parse(Node.Attributes["y"].Value));
                MA.OnLevel = int.Parse(Node.Attributes["onlevel"].Value);
                Assets.Add(MA);
            }

            if (CurrentMap == null)
            {
                if (Maps.Count > 0)
                {
                    CurrentMap = Maps[0];
                    MapTransDest = 0;
                    LevelNumber = 0;
                }
                else
                {
                    LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "No Maps Available";
                }
            }
        }
        catch (System.Exception E)
        {
            Debug.LogError(E.ToString());
        }

        if (CurrentMap != null)
        {
            StartCoroutine(LoadActiveMap());
        }
        MainMapLoaded = true;

        // Up is disabled on the first level, and Down on the last or only one.
        if (LevelNumber == 0)
        {
            UpButton.interactable = false;
        }

        if (Maps.Count > 1)
        {
            if (LevelNumber < Maps.Count - 1)
            {
                DownButton.interactable = true;
            }
            else
            {
                DownButton.interactable = false;
            }

            if (LevelNumber > 0)
            {
                UpButton.interactable = true;
            }
            else
            {
                UpButton.interactable = false;
            }
        }
        else
        {
            DownButton.interactable = false;
        }
    }

    /// <summary>
    /// Rebuild the list of buttons, one for each asset.
    /// </summary>
    void RefreshList()
    {
        // Clear the list
        foreach (Transform CT in ScrollRegion.transform)
        {
            // ItemButton is the hidden template and must survive the clear.
            if (CT == ItemButton.transform)
            {
                continue;
            }
            Destroy(CT.gameObject);
        }

        float Height = -30.0f;
        // The list is filled in reverse, so the last asset is at the top. Rows are 35 apart from
        // -30. Example: three assets end at Height -135, giving a content height of 135.
        for (int Indx = Assets.Count - 1; Indx >= 0; Indx--)
        {
            MapAsset MA = Assets[Indx];
            GameObject NewButton = Instantiate(ItemButton.gameObject);
            NewButton.transform.SetParent(ItemButton.transform.parent, false);
            NewButton.SetActive(true);

            RectTransform NewRT = NewButton.GetComponent<RectTransform>();
            NewRT.anchoredPosition = new Vector3(2, Height);
            Height -= 35.0f;

            // Set the title of the button to match the map asset name
            Text ButtonText = NewButton.GetComponentInChildren<Text>();
            NewButton.name = Assets[Indx].Name;
            ButtonText.text = Assets[Indx].Name;
        }
        ScrollRegion.sizeDelta = new Vector2(ScrollRegion.sizeDelta.x, -Height);
    }

    /// <summary>
    /// Download the image of the destination map level, size the map to it and place the asset markers.
    /// If the download fails, the list of assets is shown instead.
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadActiveMap()
    {
        ActiveMapLoading = true;
        ItemList.SetActive(false);
        Debug.Log("Loading Map " + Maps[MapTransDest].Name);
        LoadedMap L = Maps[MapTransDest];

        string url = BaseServer + L.File;
        Debug.LogWarning(url);
        if (url.IndexOf("http") == -1)
        {
            url = "http://" + url;
        }
        WWW query = new WWW(url);
        yield return query;

        if (!string.IsNullOrEmpty(query.error))
        {
            // Server Not Responding. It may be we are not on the configured network
            Debug.LogError(query.error);
            LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Error: " + query.error;
            // Without a map image, the asset list is shown instead.
            ItemList.SetActive(true);
            RefreshList();
        }
        else
        {
            // The texture is kept on its LoadedMap, so MapUp, MapDown and the focus methods reuse
            // it instead of downloading again.
            Maps[MapTransDest].Texture = query.texture;
            // A level change may have moved on during the download, so the sprite is set only if
            // this map is still current.
            if (CurrentMap == Maps[MapTransDest])
            {
                MapPanel.sprite = Sprite.Create(Maps[MapTransDest].Texture, new Rect(0, 0, Maps[MapTransDest].Texture.width, Maps[MapTransDest].Texture.height), new Vector2(0.0f, 0.0f));
            }
            LoadingPanel.SetActive(false);
            MapPanel.color = new Color(1, 1, 1, 1);

            float Aspect = ((float)Maps[MapTransDest].Texture.width / (float)Maps[MapTransDest].Texture.height);
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            // Wide images keep the width and portrait ones keep the height. Example: 2000x1000
            // gives aspect 2, so an 800-wide panel becomes 800x400.
            if (Aspect > 1)
            {
                RT.sizeDelta = new Vector3(RT.sizeDelta.x, RT.sizeDelta.x / Aspect);
            }
            else
            {
                RT.sizeDelta = new Vector3(RT.sizeDelta.y * Aspect, RT.sizeDelta.y);
            }

            int Processed = 0;
            // Markers are created only on the first load after Load().
            if (First == true)
            {
                for (int Indx = Assets.Count - 1; Indx >= 0; Indx--)
                {
                    MapAsset MA = Assets[Indx];
                    GameObject NewP = Instantiate(Pointer);
                    NewP.transform.SetParent(Pointer.transform.parent, false);
                    NewP.SetActive(true);
                    RectTransform NewRT = NewP.GetComponent<RectTransform>();
                    Vector2 dp = MapToLocal(MA.Position);
                    NewRT.anchoredPosition = dp;

                    Assets[Indx].Ob = NewP;
                    NewP.SetActive(true);
                    NewP.name = Assets[Indx].Name;
                    Processed++;
                }
            }
            // The fitted size becomes the base that zoom multiplies.
            OriginalSize = RT.sizeDelta;
        }

        if (CurrentMap == Maps[MapTransDest])
        {
            LevelName.text = CurrentMap.Name;
            Realign();
        }
        // First is cleared only once a texture exists, so a failed download leaves marker creation
        // for a later successful load.
        if (First == true && L.Texture != null)
        {
            First = false;
        }
    }

    /// <summary>
    /// Bring the assets back into line with their respective geographical locations, taking into
    /// account the new zoom etc settings.
    /// </summary>
    public void Realign()
    {
        foreach (MapAsset MA in Assets)
        {
            if (MA.Ob == null)
            {
                continue;
            }
            RectTransform NewRT = MA.Ob.GetComponent<RectTransform>();
            Vector2 dp = MapToLocal(MA.Position);
            NewRT.anchoredPosition = dp;

            // Markers stay positioned while hidden, so they are correct when their level returns.
            // OnLevel is 1-based.
            if (MA.OnLevel != LevelNumber + 1)
            {
                MA.Ob.SetActive(false);
                continue;
            }
            MA.Ob.SetActive(true);
        }
    }

    /// <summary>
    /// Convert a map position into a location at the current map scale that respects the height requrements.
    /// </summary>
    /// <param name="V"></param>
    /// <returns></returns>
    Vector2 MapToLocal(Vector2 V)
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();

        float a = RT.rect.width / Bnds.size.x;
        float d = -(RT.rect.height / Bnds.size.y);

        // Map y is negated, so markers go downward from the panel's anchor as map y grows.
        // Example: rect width 800, bounds width 100, min x 10: map x 60 gives (60 - 10) * 8 = 400.
        return new Vector2((V.x - Bnds.min.x) * a, (V.y - Bnds.min.y) * d);
    }

    /// Start is called just before any of the
    /// Update methods is called the first time.
    void Start()
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        // The panel starts at screen size, and this is the zoom base until a map is fitted.
        RT.sizeDelta = OriginalSize = new Vector2(Screen.width, Screen.height);
    }

    bool First = false;

    /// <summary>
    /// Open the map panel for the currently active asset
    /// </summary>
    public void Load(bool ClearEverything = true)
    {
        Animator A = gameObject.GetComponent<Animator>();
        A.SetBool("Closed", false);

        First = true;
        for (int Indx = Assets.Count - 1; Indx >= 0; Indx--)
        {
            Destroy(Assets[Indx].Ob);
            // With ClearEverything false, existing assets keep their entries and lose only their
            // markers; CompleteMapSet then appends the server's assets to them.
            if (ClearEverything == true)
            {
                Assets.RemoveAt(Indx);
            }
        }
        Maps.Clear();
        CurrentMap = null;
        MapTransTimer = -1;
        MainMapLoading = false;
        ActiveMapLoading = false;
        MainMapLoaded = false;
        ActiveMapLoaded = false;


        // The pivot, position and size from earlier zooms and focusing are reset before reloading.
        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RT.pivot = new Vector2(0.5f, 0.5f);
        RT.anchoredPosition = Vector2.zero;
        RT.sizeDelta = OriginalSize;

        StartCoroutine(LoadMapSet());
    }

    Vector2 MDPos = new Vector2();
    bool MDown = false;

    /// <summary>
    /// Handle mouse down event
    /// </summary>
    public void MouseDown()
    {
        RectTransform RT = MapPanel.GetComponent<RectTransform>();

        MDPos = Input.mousePosition;
        MDown = true;
    }

    /// <summary>
    /// Handle mouse up event
    /// </summary>
    public void MouseUp()
    {
        MDown = false;
    }

    /// <summary>
    /// Handle mouse move event
    /// </summary>
    public void MouseMove()
    {
        // With two touches the drag is skipped, but MDPos is still updated so the map doesn't jump
        // when one finger lifts.
        if (Input.touchCount <= 1)
        {
            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            Vector2 Position = RT.anchoredPosition;
            RT.anchoredPosition += new Vector2(Input.mousePosition.x - MDPos.x, Input.mousePosition.y - MDPos.y);
        }
        else
        {
        }
        MDPos = Input.mousePosition;
    }

    /// <summary>
    /// Update is called every frame, if the
    /// MonoBehaviour is enabled.
    /// </summary>
    void Update()
    {
        if (ClosingTimer != -1)
        {
            // Deactivates 0.8 s after Close, letting the "Closed" animation play.
            float T = Time.time - ClosingTimer;
            if (T > 0.8f)
            {
                ClosingTimer = -1;
                gameObject.SetActive(false);
            }
        }
        if (MapTransTimer != -1)
        {
            // The level transition takes one second. During the first half the panel shrinks to
            // half size and fades out. At the midpoint it swaps to the destination map once, then
            // grows from 1.2x back to full size while fading in. Lerp clamps, so the last frame
            // with T over 1 ends at full scale and alpha.
            float T = Time.time - MapTransTimer;
            if (T > 1.0f)
            {
                MapTransTimer = -1;
            }
            if (T < 0.5)
            {
                T = T * 2.0f;

                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale, MapTransScale * 0.5f, T);
                MapPanel.GetComponent<Image>().color = new Color(1, 1, 1, 1.0f - T);
            }
            else
            {
                if (CurrentMap != Maps[MapTransDest])
                {
                    LevelNumber = MapTransDest;
                    CurrentMap = Maps[MapTransDest];
                    // If the download hasn't finished, the default sprite is shown. LoadActiveMap
                    // sets the real sprite when it lands and this map is still current.
                    if (CurrentMap.Texture != null)
                    {
                        MapPanel.sprite = Sprite.Create(Maps[MapTransDest].Texture, new Rect(0, 0, Maps[MapTransDest].Texture.width, Maps[MapTransDest].Texture.height), new Vector2(0.0f, 0.0f));
                    }
                    else
                    {
                        MapPanel.sprite = DefaultTexture;
                        MapPanel.color = new Color(1, 1, 1, 0.0f);
                    }
                    LoadingPanel.SetActive(false);
                    MapPanel.color = new Color(1, 1, 1, 1);

                    if (CurrentMap.Texture != null)
                    {
                        float Aspect = (float)Maps[MapTransDest].Texture.width / (float)Maps[MapTransDest].Texture.height;
                        RectTransform RT = MapPanel.GetComponent<RectTransform>();
                        if (Aspect > 1)
                        {
                            RT.sizeDelta = new Vector3(RT.sizeDelta.x, RT.sizeDelta.x / Aspect);
                        }
                        else
                        {
                            RT.sizeDelta = new Vector3(RT.sizeDelta.y * Aspect, RT.sizeDelta.y);
                        }
                    }
                    LevelName.text = CurrentMap.Name;
                    Debug.Log("New Level Number: " + LevelNumber);

                }
                T = (T - 0.5f) * 2.0f;
                MapPanel.transform.localScale = Vector3.Lerp(MapTransScale * 1.2f, Vector3.one, T);
                MapPanel.GetComponent<Image>().color = new Color(1, 1, 1, T);

                Realign();
            }
        }
        if (SlideIntoPlace > -1)
        {
            float T = Time.time - SlideIntoPlace;


            RectTransform RT = MapPanel.GetComponent<RectTransform>();

            if (T >= 1.0f)
            {
                SlideIntoPlace = -1;
                RT.anchoredPosition = ToPos;
            }
            else
            {
                // SmoothStep eases the slide over one second, and the last frame snaps exactly to
                // ToPos.
                float Diff = Mathf.SmoothStep(0.0f, 1.0f, T);
                RT.anchoredPosition = Vector2.Lerp(FromPos, ToPos, Diff);
            }
        }

        // Update the loading flags.
        if (MainMapLoading == true)
        {
            if (MainMapLoaded == true)
            {
                MainMapLoading = false;
            }
        }
        if (ActiveMapLoading == true)
        {
            if (ActiveMapLoaded == false)
            {
                ActiveMapLoading = false;
            }
        }

        if (MDown == true)
        {
            MouseMove();
        }

        // Handle zoom events
        float ZoomBefore = TotalZoom;
        Vector2 MouseCentre = new Vector2();

        try
        {
            // The wheel step scales with the current zoom, so each notch changes the size by the
            // same proportion. GetAxis throws when the axis isn't defined, and zoom then comes
            // only from touches.
            float _z = Input.GetAxis("Mouse ScrollWheel") * WheelSensitivity;
            _z = _z * TotalZoom;
            TotalZoom += _z;

            MouseCentre = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        }
        catch
        {
            // Fail quietly.
        }

        if (Input.touchCount == 2)
        {
            // The first frame with two touches records the start distance, midpoint and zoom.
            // Later frames scale from those. Example: fingers 200 apart at zoom 1, now 300 apart,
            // give zoom 1.5.
            if (ZoomFinger1 > -1)
            {
                float distanceBetweenFingers = (Input.touches[1].position - Input.touches[0].position).magnitude;
                TotalZoom = InitialZoom * (distanceBetweenFingers / InitialZoomDistance);
                MouseCentre = ZoomFingerCenter;
            }
            else
            {
                ZoomFinger1 = Input.touches[0].fingerId;
                ZoomFinger2 = Input.touches[1].fingerId;
                ZoomFinger1Pos = Input.touches[0].position;
                ZoomFinger2Pos = Input.touches[1].position;
                InitialZoomDistance = (ZoomFinger2Pos - ZoomFinger1Pos).magnitude;

                ZoomFingerCenter = new Vector2((ZoomFinger1Pos.x + ZoomFinger2Pos.x) / 2, (ZoomFinger1Pos.y + ZoomFinger2Pos.y) / 2);


                InitialZoom = TotalZoom;
            }
        }
        else
        {
            // Reset for future events.
            ZoomFinger1 = -1;
        }

        try
        {
            if (TotalZoom != ZoomBefore)
            {
                RectTransform RT = MapPanel.GetComponent<RectTransform>();

                Vector2 localPosition;
                // The null camera is what a Screen Space Overlay canvas uses.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(RT, MouseCentre, null, out localPosition);

                // Moves the pivot onto the point under the cursor or pinch centre, and shifts
                // anchoredPosition by the same local offset so the image doesn't jump. The resize
                // below then grows or shrinks around that point.
                Vector2 NewPivot = new Vector2(RT.pivot.x * RT.rect.width, RT.pivot.y * RT.rect.height);
                NewPivot = NewPivot + localPosition;

                RT.pivot = new Vector2(NewPivot.x / RT.rect.width, NewPivot.y / RT.rect.height);
                RT.anchoredPosition += localPosition;

                // The clamp runs after the pivot shift, so a zoom that hits a limit still
                // re-pivots and realigns.
                if (TotalZoom < 0.25f)
                {
                    TotalZoom = 0.25f;
                }
                if (TotalZoom > 100.0f)
                {
                    TotalZoom = 100.0f;
                }

                // The size is always OriginalSize times the zoom, never the previous size times a
                // step, so rounding can't build up. Markers depend on the rect size, so they are
                // realigned.
                RT.sizeDelta = OriginalSize * TotalZoom;

                Realign();
            }
        }
        catch
        {
            Debug.Log("Scroll Failed!");
        }
    }

    /// <summary>
    /// Focus On The Asset That This Object Is Supposed To Represent
    /// </summary>
    public void FocusOnAsset()
    {
        // Assets[0] is the asset focused here, and its marker must already exist. OnLevel is
        // 1-based, while LevelNumber indexes Maps from 0.
        if (Assets[0].OnLevel != LevelNumber + 1)
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            if (CurrentMap.Texture == null)
            {
                MapTransDest = LevelNumber;
                StartCoroutine(LoadActiveMap());
            }
            else
            {
                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0.0f, 0.0f));
            }
            LevelName.text = CurrentMap.Name;
            if (LevelNumber == 0)
            {
                UpButton.interactable = false;
            }
            DownButton.interactable = true;
            Realign();
        }

        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RectTransform NewRT = Assets[0].Ob.GetComponent<RectTransform>();
        Vector2 Position = NewRT.anchoredPosition;
        Rect pos = RT.rect;
        // Marker y is zero or negative (see MapToLocal), so 1 + y/height gives a pivot between 0
        // and 1 measured from the bottom.
        Vector2 Centre = new Vector2(Position.x / RT.rect.width, 1.0f + (Position.y / RT.rect.height));
        RT.pivot = Centre;
        // Changing the pivot moves the rect. Subtracting the change in its min corner keeps the
        // image still before the slide starts.
        Rect Ps = RT.rect;
        Vector2 Dif = new Vector2(Ps.xMin - pos.xMin, Ps.yMin - pos.yMin);
        RT.anchoredPosition -= Dif;

        // Now, lerp to the centre.
        SlideIntoPlace = Time.time;
        FromPos = RT.anchoredPosition;
        // Sliding the pivot to the anchor brings the asset's marker to the anchor point.
        ToPos = Vector2.zero;
    }

    /// <summary>
    /// Force Focus On The Asset That This Object Is Supposed To Represent
    /// </summary>
    public void ForceFocusOnAsset()
    {
        if (Assets[0].OnLevel != LevelNumber + 1)
        {
            LevelNumber = Assets[0].OnLevel - 1;
            CurrentMap = Maps[LevelNumber];
            if (CurrentMap.Texture == null)
            {
                MapTransDest = LevelNumber;
                StartCoroutine(LoadActiveMap());
            }
            else
            {
                MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0.0f, 0.0f));
            }
            LevelName.text = CurrentMap.Name;
            if (LevelNumber == 0)
            {
                UpButton.interactable = false;
            }
            DownButton.interactable = true;
            Realign();
        }

        RectTransform RT = MapPanel.GetComponent<RectTransform>();
        RectTransform NewRT = Assets[0].Ob.GetComponent<RectTransform>();
        Vector2 Position = NewRT.anchoredPosition;
        Rect pos = RT.rect;
        Vector2 Centre = new Vector2(Position.x / RT.rect.width, 1.0f + (Position.y / RT.rect.height));
        RT.pivot = Centre;

        // Unlike FocusOnAsset, this jumps straight to the asset with no compensation or slide.
        RT.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Focus Up On The Asset That This Object Is Supposed To Represent
    /// </summary>
    public void FocusOnLocation()
    {
        // Assets[1] is the location; with fewer than two assets nothing happens.
        if (Assets.Count > 1)
        {
            if (Assets[1].OnLevel != LevelNumber + 1)
            {
                LevelNumber = Assets[1].OnLevel - 1;
                CurrentMap = Maps[LevelNumber];
                if (CurrentMap.Texture == null)
                {
                    MapTransDest = LevelNumber;
                    StartCoroutine(LoadActiveMap());
                }
                else
                {
                    MapPanel.sprite = Sprite.Create(CurrentMap.Texture, new Rect(0, 0, CurrentMap.Texture.width, CurrentMap.Texture.height), new Vector2(0.0f, 0.0f));
                }

                LevelName.text = CurrentMap.Name;
                if (LevelNumber == 0)
                {
                    UpButton.interactable = false;
                }
                DownButton.interactable = true;
                Realign();
            }

            RectTransform RT = MapPanel.GetComponent<RectTransform>();
            RectTransform NewRT = Assets[1].Ob.GetComponent<RectTransform>();
            Vector2 Position = NewRT.anchoredPosition;
            Rect pos = RT.rect;
            Vector2 Centre = new Vector2(Position.x / RT.rect.width, 1.0f + (Position.y / RT.rect.height));
            RT.pivot = Centre;
            Rect Ps = RT.rect;
            Vector2 Dif = new Vector2(Ps.xMin - pos.xMin, Ps.yMin - pos.yMin);
            RT.anchoredPosition -= Dif;

            // Now, lerp to the centre.
            SlideIntoPlace = Time.time;
            FromPos = RT.anchoredPosition;
            ToPos = Vector2.zero;
        }
    }

    /// <summary>
    /// This data represents an asset with its map position, title, current level etc.
    /// </summary>
    [System.Serializable]
    public class MapAsset
    {
        /// <summary>
        /// The display name of the asset.
        /// </summary>
        public string Name;

        /// <summary>
        /// The asset ID as reported by the server.
        /// </summary>
        public int ID;

        /// <summary>
        /// An on screen visible object showing the position and title of the current asset.
        /// </summary>
        public GameObject Ob;

        /// <summary>
        /// A 2D position in map space where the asset should be shown. Check the MapLoader class
        /// to ensure the coordinate frame is understood.
        /// </summary>
        public Vector2 Position;

        /// <summary>
        /// A numeric map level ID for where the asset should be visibly shown, based on the mapping of levels
        /// downloaded from the server.
        /// </summary>
        public int OnLevel = int.MaxValue;
    }

    /// <summary>
    /// This class represents a loaded map and its metadata about the source information, local copy, etc.
    /// </summary>
    class LoadedMap
    {
        /// <summary>
        /// The display name of the level for the UI layer
        /// </summary>
        public string Name;

        /// <summary>
        /// The path of the source image on the server
        /// </summary>
        public string File;

        /// <summary>
        /// The texture as loaded from the remote server.
        /// </summary>
        public Texture2D Texture;
    }

    /// <summary>
    /// This list contains the actual flat 2D mapping data, one entry per level.
    /// </summary>
    List<LoadedMap> Maps = new List<LoadedMap>();

    /// <summary>
    /// Where the map position starts when it slides into place.
    /// </summary>
    Vector2 FromPos;

    /// <summary>
    /// Where the map position stops when it slides into place.
    /// </summary>
    Vector2 ToPos;



    /// <summary>
    /// The current set of assets from the webserver
    /// </summary>
    public List<MapAsset> Assets = new List<MapAsset>();

    /// <summary>
    /// A focal point / marker for a local point of interest on the map.
    /// </summary>
    public GameObject Pointer;

    /// <summary>
    /// The bounds of the map in map space, as given by the server.
    /// </summary>
    Bounds Bnds;

    /// <summary>
    /// For touch layers, this is the original size of the UI element, which changes when zooming etc. 
    /// </summary>
    Vector2 OriginalSize;

    /// <summary>
    /// The currently visible map object
    /// </summary>
    LoadedMap CurrentMap = null;

    /// <summary>
    /// If the user wants to move around the map themselves, the map can be made clickable.
    /// </summary>
    public bool Clickable = false;

    /// <summary>
    /// The default image for the map, if it is not immediately available or won't load.
    /// </summary>
    public Sprite DefaultTexture;

    float MapTransTimer = -1.0f;
    float SlideIntoPlace = -1.0f;

    /// <summary>
    /// Multiplier on OriginalSize, kept between 0.25 and 100 when applied.
    /// </summary>
    float TotalZoom = 1.0f;
    public float WheelSensitivity = 0.001f;

    /// <summary>
    /// Index into Maps of the level being loaded or transitioned to.
    /// </summary>
    int MapTransDest = -1;

    int ZoomFinger1 = -1;
    int ZoomFinger2 = -1;
    Vector2 ZoomFinger1Pos;
    Vector2 ZoomFinger2Pos;
    Vector2 ZoomFingerCenter;
    float InitialZoomDistance = 0.0f;
    float InitialZoom = 1.0f;
    Vector3 MapTransScale = Vector3.one;

    /// <summary>
    /// Index into Maps from 0, while MapAsset.OnLevel counts from 1.
    /// </summary>
    int LevelNumber = 0;

    /// <summary>
    /// Shows the name of the current level
    /// </summary>
    public Text LevelName;

    /// <summary>
    /// The list of asset buttons shown when the map can't be loaded.
    /// </summary>
    public RectTransform ScrollRegion;
    public Button ItemButton;
    public GameObject ItemList;

    /// <summary>
    /// Does nothing on the first level. Otherwise it starts the one-second transition in Update.
    /// The Animator stays off until Close turns it back on.
    /// </summary>
    public void MapUp()
    {
        if (LevelNumber == 0)
        {
            return;
        }
        MapTransDest = LevelNumber - 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        // A missing texture is downloaded while the transition runs.
        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == 0)
        {
            UpButton.interactable = false;
        }
        DownButton.interactable = true;
    }

    /// <summary>
    /// Does nothing on the last level; otherwise it mirrors MapUp.
    /// </summary>
    public void MapDown()
    {
        if (LevelNumber == Maps.Count - 1)
        {
            return;
        }
        MapTransDest = LevelNumber + 1;
        MapTransTimer = Time.time;
        MapTransScale = MapPanel.transform.localScale;
        gameObject.GetComponent<Animator>().enabled = false;

        if (Maps[MapTransDest].Texture == null)
        {
            StartCoroutine(LoadActiveMap());
        }

        if (MapTransDest == Maps.Count - 1)
        {
            DownButton.interactable = false;
        }
        UpButton.interactable = true;
    }

    /// <summary>
    /// The buttons that shift between map levels.
    /// </summary>
    public Button UpButton;
    public Button DownButton;
    public ScrollRect SRect;
}
