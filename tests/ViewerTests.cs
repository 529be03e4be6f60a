/*
 * Runs the 360° viewer, its scene builder and the floor-plan map against the replacement server's
 * example site. Viewer and Builder put together by hand the objects those components expect, and
 * Viewer hooks the client's AlertHandler to the viewer. Each test connects a client, sets the
 * environment asset or map asset, starts a load and waits with Scene.Until for downloads to show
 * up. The site's cameras are Pump Hall (201), Filter Gallery (202) and Outfall (203), and its
 * assets include 101 to 103.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The 360° viewer and the floor-plan map against the replacement server.
public class ViewerTests
{

    // The viewer's objects as its scene holds them: a scene sphere, a hotspot indicator template, the blur and alerts.
    static Scene360 Viewer(ARDIServer c)
    {
        Scene360 v = new GameObject("Viewer").AddComponent<Scene360>();
        v.Scenes = new System.Collections.Generic.List<Scene360.Scene>();
        v.SceneSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // Scaled to 10 so the sphere surrounds the view and hotspot positions lie inside it.
        v.SceneSphere.transform.localScale = Vector3.one * 10f;
        // An inactive template carrying a LineRenderer and the Indicator with its IDName, Title
        // and Background parts; each hotspot gets its own indicator from it.
        GameObject ind = v.ObjectIndicator = new GameObject("Indicator");
        ind.AddComponent<LineRenderer>();
        Indicator i = ind.AddComponent<Indicator>();
        GameObject spot = Scene.Child(ind, "Spot");
        i.IDName = spot.AddComponent<TextMesh>();
        i.Title = Scene.Child(spot, "Title");
        i.Background = Scene.Child(spot, "Background");
        ind.SetActive(false);
        v.BlurManager = new GameObject("Blur").AddComponent<BlurControl>();
        v.BlurManager.BlurMaterial = new Material(Shader.Find("Blur"));
        // A high blur speed keeps scene changes short, so the blur reaches Clear within a few
        // frames.
        v.BlurManager.BlurSpeed = 100f;
        // The MouseMovement from the core scene turns the view; tests read its Rotating flag and
        // forward vector.
        v.MouseMovementHandler = Object.FindObjectOfType<MouseMovement>();
        AlertHandler alerts = c.GetComponent<AlertHandler>();
        alerts.Scene = v;
        alerts.AlertIcon = new GameObject("AlertIcon");
        alerts.AlertIcon.AddComponent<AlertPulse>();
        // The pulse icon starts hidden.
        alerts.AlertIcon.SetActive(false);
        return v;
    }

    static SceneBuilder360 Builder(Scene360 v)
    {
        SceneBuilder360 b = new GameObject("Builder").AddComponent<SceneBuilder360>();
        b.SceneSet = v;
        b.Map = new GameObject("Map", typeof(Animator)).AddComponent<MapLoader>();
        b.Chooser = new GameObject("Cameras").AddComponent<CameraList>();
        // The camera button's parent list is where the chooser's rows appear; tests read their
        // Text labels from it.
        GameObject list = new GameObject("List", typeof(RectTransform));
        b.Chooser.ButtonToCopy = Scene.Child(list, "Camera", typeof(Button), typeof(CameraSelectButton));
        Scene.Child(b.Chooser.ButtonToCopy, "Background").AddComponent<Image>();
        Scene.Child(b.Chooser.ButtonToCopy, "Label").AddComponent<Text>();
        // The chooser starts closed; tests open it before a search.
        b.Chooser.gameObject.SetActive(false);
        return b;
    }

    [Fact]
    public void ScenesAreListedLoadedAndWalked()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => c.Connected));
            // Set after the connection is made; it names the environment asset whose scenes and
            // map BuildScene loads.
            c.EnvironmentAsset = 1;
            Scene360 v = Viewer(c);
            SceneBuilder360 b = Builder(v);
            Scene.Frames(1);
            b.BuildScene();
            Assert.True(Scene.Until(() => v.Scenes.Count == 3));
            Assert.Equal(3, b.Map.Assets.Count);
            // Labels come in alphabetical order. Empty texts are filtered out, so only the three
            // scene names remain.
            Assert.Equal(new[] { "Filter Gallery", "Outfall", "Pump Hall" },
                b.Chooser.ButtonToCopy.transform.parent.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != ""));

            v.PreloadScene(v.Scenes.First(x => x.ARDIID == 201));
            // Pump Hall has two hotspots, asset 101 and a link to scene 202, and both indicators
            // must be active.
            Assert.True(Scene.Until(() => v.currentScene != null && v.currentScene.hotspots.Count == 2 && v.currentScene.hotspots.All(h => h.Indicator.activeSelf)));
            Scene360.HotSpot pump = v.currentScene.hotspots.First(h => h.IDName == "101");
            Assert.Equal("Pump 101", pump.Indicator.GetComponent<Indicator>().IDName.text);
            Assert.False(pump.IsLink);
            Assert.True(v.currentScene.hotspots.First(h => h.IDName == "202").IsLink);
            // The pump hotspot's first position lies 5 units from the centre.
            Assert.Equal(5f, pump.positions[0].magnitude, 2);
            Assert.Same(pump.Indicator, v.FindAssetInScene(101));
            v.AlertManager.GenerateAlerts();
            // Alerts fetched from the site add a "High Temperature" SharedProperty to the pump's
            // indicator.
            Assert.True(Scene.Until(() => pump.Indicator.GetComponents<SharedProperty>().Any(p => p.Name == "High Temperature")));

            v.LookAtAsset(101);
            // The turn must finish with the view pointing at the indicator's first child, which is
            // near +z within three degrees.
            Assert.True(Scene.Until(() => !v.MouseMovementHandler.Rotating && Vector3.Angle(v.MouseMovementHandler.transform.forward, pump.Indicator.transform.GetChild(0).position) < 0.1f));
            Assert.True(Vector3.Angle(v.MouseMovementHandler.transform.forward, Vector3.forward) < 3f);

            v.MoveToScene(202);
            Assert.True(Scene.Until(() => v.currentScene.ARDIID == 202 && v.BlurManager.State == BlurControl.BlurState.Clear));

            // A click on a link to a scene that is not configured leaves the view as it is.
            Indicator nowhere = v.currentScene.hotspots.First(h => h.IsLink).Indicator.GetComponent<Indicator>();
            // The link's id is changed to 999 only after the view has turned to it. The click then
            // goes to a scene that is not configured.
            v.LookAtAsset(nowhere.ARDIID);
            Assert.True(Scene.Until(() => !v.MouseMovementHandler.Rotating));
            nowhere.ARDIID = 999;
            // A press and a release take one frame each; Input flags are cleared after each so
            // they do not repeat. Five more frames give a scene change time to start.
            Input.mousePosition = Camera.main.WorldToScreenPoint(nowhere.GetComponent<Collider>().bounds.center);
            Input.mouseDown[0] = true;
            Scene.Frames(1);
            Input.mouseDown[0] = false;
            Input.mouseUp[0] = true;
            Scene.Frames(1);
            Input.mouseUp[0] = false;
            Input.mousePosition = Vector3.zero;
            Scene.Frames(5);
            Assert.Equal(BlurControl.BlurState.Clear, v.BlurManager.State);

            // A path to an asset that no camera shows ends with the loading icon hidden.
            v.LoadingIcon = new GameObject("Loading");
            // No camera shows asset 999, so path finding gives up and the loading icon must end
            // hidden.
            v.GeneratePath(999, 202);
            Assert.True(Scene.Until(() => !v.LoadingIcon.activeSelf));

            v.GeneratePath(203, 201);
            Assert.True(Scene.Until(() => v.ExploringPath));
            // Each step reads scene>asset to look at. The route passes 201, 202 and 203, and its
            // last step carries -1.
            Assert.Equal(new[] { "201>202", "202>203", "203>-1" }, v.Path.Select(p => p.Scene + ">" + p.LookAtAssetID));

            // A server slow to answer holds up no frame while alerts are asked for.
            System.Net.Sockets.TcpListener slow = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // The listener never accepts, so a request to it gets no answer. Pointing the client's
            // web port at it tests that alert fetching does not block frames: two frames must
            // finish within a second.
            slow.Start();
            c.WebPortNumber = ((System.Net.IPEndPoint)slow.LocalEndpoint).Port;
            System.Diagnostics.Stopwatch w = System.Diagnostics.Stopwatch.StartNew();
            v.AlertManager.GenerateAlerts();
            Scene.Frames(2);
            Assert.True(w.Elapsed.TotalSeconds < 1);
            slow.Stop();
        }
    }

    [Fact]
    public void TheCommandLineSceneOpensAndASearchMovesToItsMatch()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            // --scene 202 makes BuildScene open Filter Gallery first.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort, "--scene", "202");
            Assert.True(Scene.Until(() => c.Connected));
            c.EnvironmentAsset = 1;
            Scene360 v = Viewer(c);
            SceneBuilder360 b = Builder(v);
            b.BuildScene();
            Assert.True(Scene.Until(() => v.currentScene != null && v.currentScene.ARDIID == 202));

            b.Chooser.gameObject.SetActive(true);
            b.Chooser.Search("outf");
            Transform list = b.Chooser.ButtonToCopy.transform.parent;
            Assert.True(Scene.Until(() => list.GetComponentsInChildren<Text>().Select(t => t.text).SequenceEqual(new[] { "Filter Gallery", "Outfall" })));
            // The second row is Outfall. Its Viewer is set here before the click.
            CameraSelectButton outfall = list.GetComponentsInChildren<CameraSelectButton>()[1];
            outfall.Viewer = v;
            outfall.ClickIt();
            // Choosing a camera closes the chooser before the move to 203 completes.
            Assert.False(b.Chooser.gameObject.activeSelf);
            Assert.True(Scene.Until(() => v.currentScene.ARDIID == 203 && v.BlurManager.State == BlurControl.BlurState.Clear));
            // The outfall is a 3:2 partial panorama: the sphere's texture spans three quarters of its height.
            Assert.Equal(0.75f, v.SceneSphere.GetComponent<MeshRenderer>().material.GetTextureScale("_MainTex").y);

            // The cameras that show an asset come back as "From ..." rows; choosing one moves there.
            b.Chooser.gameObject.SetActive(true);
            // Asset 202 is seen from two cameras, so the chooser lists them as rows and does not
            // move.
            b.Chooser.FindCamerasFor(202);
            Assert.True(Scene.Until(() => list.GetComponentsInChildren<Text>().Select(t => t.text).SequenceEqual(new[] { "From Outfall", "From Pump Hall" })));
            CameraSelectButton fromPumpHall = list.GetComponentsInChildren<CameraSelectButton>()[1];
            fromPumpHall.Viewer = v;
            fromPumpHall.ClickIt();
            Assert.True(Scene.Until(() => v.currentScene.ARDIID == 201 && v.BlurManager.State == BlurControl.BlurState.Clear));

            // An asset that one camera shows moves the view there at once.
            b.Chooser.ButtonToCopy.GetComponent<CameraSelectButton>().Viewer = v;
            // The template is hidden and gets the viewer before the chooser opens, ahead of
            // FindCamerasFor.
            b.Chooser.ButtonToCopy.SetActive(false);
            b.Chooser.gameObject.SetActive(true);
            v.MoveToScene(203);
            Assert.True(Scene.Until(() => v.currentScene.ARDIID == 203 && v.BlurManager.State == BlurControl.BlurState.Clear));
            b.Chooser.FindCamerasFor(101);
            // Asset 101 has one camera, Pump Hall, so the view moves to 201 and the chooser closes
            // without a click.
            Assert.True(Scene.Until(() => v.currentScene.ARDIID == 201 && !b.Chooser.gameObject.activeSelf));

            Open360Scene opener = new GameObject("Open").AddComponent<Open360Scene>();
            opener.Scn = v;
            opener.Mapper = b.Map;
            opener.SceneName = "Filter Gallery";
            // The scene is found by its name, Filter Gallery, which resolves to 202.
            opener.OpenScene();
            Assert.True(Scene.Until(() => v.currentScene.ARDIID == 202));
        }
    }

    [Fact]
    public void TheMapPlacesItsAssetsOnTheCurrentLevel()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            // Builds the parts MapLoader fills: loading panel and text, map image with a marker,
            // level name, item list with a template button, and up and down buttons.
            MapLoader map = new GameObject("Map", typeof(RectTransform)).AddComponent<MapLoader>();
            map.gameObject.AddComponent<Animator>();
            map.LoadingPanel = Scene.Child(map.gameObject, "Loading");
            Scene.Child(map.LoadingPanel, "Text").AddComponent<Text>();
            map.MapPanel = Scene.Child(map.gameObject, "MapImage").AddComponent<Image>();
            map.Pointer = Scene.Child(map.MapPanel.gameObject, "Marker");
            map.Pointer.SetActive(false);
            map.LevelName = Scene.Child(map.gameObject, "Level").AddComponent<Text>();
            map.ItemList = Scene.Child(map.gameObject, "Items");
            map.ScrollRegion = Scene.Child(map.ItemList, "Region").GetComponent<RectTransform>();
            map.ItemButton = Scene.Child(map.ScrollRegion.gameObject, "Item").AddComponent<Button>();
            Scene.Child(map.ItemButton.gameObject, "Label").AddComponent<Text>();
            map.UpButton = Scene.Child(map.gameObject, "Up").AddComponent<Button>();
            map.DownButton = Scene.Child(map.gameObject, "Down").AddComponent<Button>();
            Assert.True(Scene.Until(() => c.Connected));
            // Asset 1 is the environment, so the map opens on the level the site marks current,
            // Ground.
            map.AssetID = 1;
            map.Load();
            Assert.True(Scene.Until(() => map.LevelName.text == "Ground"));
            Assert.Equal(new[] { "Clarifier 103", "Filter 102", "Pump 101" }, map.Assets.Select(a => a.Ob.name).OrderBy(n => n));
            // Ordered by ID, 101 and 102 are on Ground and shown, while 103 is on the other level
            // and hidden.
            Assert.Equal(new[] { true, true, false }, map.Assets.OrderBy(a => a.ID).Select(a => a.Ob.activeSelf));
            Assert.NotEqual(Vector2.zero, map.MapPanel.rectTransform.sizeDelta);
            Assert.NotEqual(map.Assets[0].Ob.GetComponent<RectTransform>().anchoredPosition, map.Assets[1].Ob.GetComponent<RectTransform>().anchoredPosition);
            Assert.True(map.DownButton.interactable);
            // Ground is the first level, so only Down can be used.
            Assert.False(map.UpButton.interactable);
            map.MapDown();
            Assert.True(Scene.Until(() => map.LevelName.text == "Mezzanine"));
            // On Mezzanine the shown and hidden assets swap.
            Assert.True(Scene.Until(() => map.Assets.OrderBy(a => a.ID).Select(a => a.Ob.activeSelf).SequenceEqual(new[] { false, false, true })));

            // An asset's map opens on the asset's own level.
            map.AssetID = 102;
            map.Load();
            Assert.True(Scene.Until(() => map.LevelName.text == "Ground"));
            map.AssetID = 103;
            map.Load();
            // Loading by an asset's ID opens that asset's own level: 102 on Ground, 103 on
            // Mezzanine.
            Assert.True(Scene.Until(() => map.LevelName.text == "Mezzanine"));
            // Focusing on an asset of a level not yet shown downloads and shows that level.
            Sprite mezzanine = map.MapPanel.sprite;
            map.FocusOnAsset();
            // A different sprite shows another level's image was downloaded.
            Assert.True(Scene.Until(() => map.MapPanel.sprite != mezzanine));

            // Opened again where no level is marked current, it opens on the first.
            map.MapDown();
            // The removal happens on the site's XML in place, so the next Load sees no current
            // level.
            Assert.True(Scene.Until(() => map.LevelName.text == "Mezzanine"));
            ((System.Xml.XmlElement)s.Site.Root.SelectSingleNode("maps/map[@name='Ground']")).RemoveAttribute("current");
            map.AssetID = 1;
            map.Load();
            Assert.True(Scene.Until(() => map.LevelName.text == "Ground"));

            // A level whose image cannot be had still opens, and its markers come with the next level that loads.
            ((System.Xml.XmlElement)s.Site.Root.SelectSingleNode("maps/map[@name='Ground']")).SetAttribute("src", "/maps/missing.png");
            // Ground's image now points at a missing file. The loading text must begin with Error
            // while the level still opens. Moving down then up must reach both levels and keep
            // every marker object, and no exception may be logged.
            map.Load();
            string log = Scene.Log(() =>
            {
                Assert.True(Scene.Until(() => map.LoadingPanel.transform.GetChild(0).GetComponent<Text>().text.StartsWith("Error")));
                map.MapDown();
                Assert.True(Scene.Until(() => map.LevelName.text == "Mezzanine" && map.Assets.All(a => a.Ob)));
                map.MapUp();
                Assert.True(Scene.Until(() => map.LevelName.text == "Ground"));
            });
            Assert.DoesNotContain("Exception", log);
        }
    }
}
