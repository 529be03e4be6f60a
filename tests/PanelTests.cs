/*
 * Builds the connection panels in code and checks them against a local test server or an offline
 * client. It covers the licence wait and status text, the saved recent-server list, adding
 * servers, choosing sub-sites and environments, update offers, tabs and several small UI scripts.
 * Panel, List and Servers assemble the object layout the tests rely on, and Labels reads back what
 * a list shows. Server tests dispose the server through a using block, and some raise
 * Time.timeScale so timed waits pass quickly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The connection panels, built as the scene holds them: each with an Animator, its list and its button template.
public class PanelTests
{

    /// <summary>
    /// The Animator is added before T, so it already exists when T is added; the tab test reads the
    /// open state back from its "In" flag.
    /// </summary>
    static T Panel<T>(string name) where T : UITransition
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.AddComponent<Animator>();
        return g.AddComponent<T>();
    }

    // A scrolled list with one template button (a Text child and the button script).
    static GameObject List<TButton>(GameObject panel, out GameObject template) where TButton : Component
    {
        // The layout is panel, then "Scroll" with a ScrollRect, then "List". The template sits
        // inside the list beside the rows made from it, which is why Labels has to skip it.
        GameObject list = Scene.Child(Scene.Child(panel, "Scroll", typeof(ScrollRect)), "List");
        template = Scene.Child(list, "Button");
        Scene.Child(template, "Label").AddComponent<Text>();
        template.AddComponent<TButton>();
        return list;
    }

    static string[] Labels(GameObject list, GameObject except = null)
    {
        // Takes every non-empty Text under the list except those whose parent is except, so
        // passing the template leaves its label out and only real rows remain.
        return list.GetComponentsInChildren<Text>().Where(t => t.transform.parent.gameObject != except && t.text != "").Select(t => t.text).ToArray();
    }

    /// <summary>
    /// The Delete button lives inside the list with its own UIServerButton, and the browser is
    /// assigned to the client's Browser field.
    /// </summary>
    static ServerBrowser Servers(ARDIServer c)
    {
        ServerBrowser b = Panel<ServerBrowser>("Servers");
        b.ServerList = List<UIServerButton>(b.gameObject, out b.ServerButton);
        b.DeleteButton = Scene.Child(b.ServerList, "Delete");
        b.DeleteButton.AddComponent<UIServerButton>();
        c.Browser = b;
        return b;
    }

    // The replacement's licence always refuses: the status holds the connection for five seconds, then opens the list.
    [Fact]
    public void TheStatusWaitsOutTheLicenceAndOpensTheServerList()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            // Five times speed shortens the real wait for the five-second licence hold.
            Time.timeScale = 5f;
            ConnectionDetails status = Panel<ConnectionDetails>("Status");
            status.Status = status.gameObject.AddComponent<Text>();
            status.BlockoutObject = new GameObject("Blockout");
            status.ServerList = Servers(c);
            status.ServerButton = Panel<UITransition>("ServerButton");
            // While the licence wait is shown the server button stays closed; it is open once the
            // status reads Connected.
            Assert.True(Scene.Until(() => status.Status.text.StartsWith("License Exceeded - Wait")));
            Assert.False(status.ServerButton.IsOpen);
            Assert.True(Scene.Until(() => status.Status.text == "Connected"));
            Assert.True(status.ServerButton.IsOpen);
            // The connection is saved as PlayerPrefs entry 0 in the form "address|name" with a
            // count of "1", and the list shows it as "name ( address )".
            Assert.Equal("1", PlayerPrefs.GetString("ServerNameCount"));
            Assert.Equal("127.0.0.1:" + s.WebPort + "|Riverside Water Treatment", PlayerPrefs.GetString("AddressList0"));
            Assert.Contains("Riverside Water Treatment ( 127.0.0.1:" + s.WebPort + " )", Labels(status.ServerList.GetComponent<ServerBrowser>().ServerList));

            // SetMessage and GetMessage are static, yet the message also lands in this panel's
            // Status text.
            ConnectionDetails.SetMessage("Asset Required");
            Assert.Equal("Asset Required", ConnectionDetails.GetMessage());
            Assert.Equal("Asset Required", status.Status.text);

            // Connecting to a port from FreePort gives a failed attempt, and the status names that
            // address.
            c.Connect("127.0.0.1:" + Scene.FreePort());
            Assert.True(Scene.Until(() => status.Status.text.StartsWith("Failed To Connect To 127.0.0.1:")));
        }
    }

    [Fact]
    public void TheRecentServerListKeepsOneEntryPerAddress()
    {
        ARDIServer c = Scene.Offline();
        ServerBrowser b = Servers(c);
        // Two of the three saved entries share 10.0.0.5. After one frame the count is "2": the
        // first entry, named "Plant A", remains and the nameless duplicate is gone.
        PlayerPrefs.SetString("ServerNameCount", "3");
        PlayerPrefs.SetString("AddressList0", "10.0.0.5|Plant A");
        PlayerPrefs.SetString("AddressList1", "10.0.0.5");
        PlayerPrefs.SetString("AddressList2", "ardi.example|Plant B");
        Scene.Frames(1);
        Assert.Equal("2", PlayerPrefs.GetString("ServerNameCount"));
        Assert.Equal(new[] { "Plant A ( 10.0.0.5 )", "Plant B ( ardi.example )" }, Labels(b.ServerList, b.ServerButton));
        // Naming "ardi.example:80" updates the entry saved as bare "ardi.example", now at index 1,
        // so the port-80 form matches the bare host.
        b.NameServer("ardi.example:80", "Plant B North");
        Assert.Equal("ardi.example|Plant B North", PlayerPrefs.GetString("AddressList1"));
        // Removal is by name; RefreshList plus one frame rebuild the rows.
        b.RemoveServer("Plant A");
        b.RefreshList();
        Scene.Frames(1);
        Assert.Equal(new[] { "Plant B North ( ardi.example )" }, Labels(b.ServerList, b.ServerButton));
    }

    [Fact]
    public void AServerButtonAndTheCreatorConnect()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            // The site is switched to require authentication, so the login goes through the
            // creator's user name and password.
            s.Site.Root.SelectSingleNode("authrequired").InnerText = "yes";
            ARDIServer c = Scene.Offline();
            ServerBrowser b = Servers(c);
            ServerCreator add = Panel<ServerCreator>("AddServer");
            add.URL = Scene.Child(add.gameObject, "Url").AddComponent<Text>();
            add.Username = Scene.Child(add.gameObject, "User").AddComponent<Text>();
            add.Password = Scene.Child(add.gameObject, "Password").AddComponent<InputField>();
            b.AddServerUI = add.gameObject;
            Scene.Frames(1);
            // OpenUI comes first, then AddServer opens the creator held in the browser's
            // AddServerUI object.
            b.OpenUI();
            b.AddServer();
            Assert.True(add.IsOpen);
            add.URL.text = "127.0.0.1:" + s.WebPort;
            add.Username.text = "operator";
            add.Password.text = "pumps4ever";
            // Scene.Log captures the log while the creator connects and the client logs in. The
            // password must not appear in it, and the creator is closed afterwards.
            Assert.DoesNotContain("pumps4ever", Scene.Log(() => { add.Connect(); Assert.True(Scene.Until(() => c.LoggedIn)); }));
            Assert.False(add.IsOpen);

            // The template button is used directly. OpenServer sets ConnectionChanged at once,
            // while the failed status only follows later.
            UIServerButton open = b.ServerButton.GetComponent<UIServerButton>();
            open.Brw = b;
            open.ServerURL = "127.0.0.1:" + Scene.FreePort();
            open.OpenServer();
            Assert.True(c.ConnectionChanged);
            Assert.True(Scene.Until(() => c.Connection == ARDIServer.ConnectionStatus.failed));
        }
    }

    [Fact]
    public void ASiteIsChosenFromTheSubSites()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            System.Xml.XmlElement sites = s.Site.Doc.CreateElement("sites");
            sites.InnerXml = "<site url=\"north\">North Works</site><site url=\"south\">South Works</site>";
            s.Site.Root.AppendChild(sites);
            // Credentials are given in the --server address as user:password@host:port.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "operator:pumps4ever@127.0.0.1:" + s.WebPort);
            ConnectionDetails status = Panel<ConnectionDetails>("Status");
            status.Status = status.gameObject.AddComponent<Text>();
            status.BlockoutObject = new GameObject("Blockout");
            SiteBrowser browser = Panel<SiteBrowser>("Sites");
            browser.ServerList = List<UISiteButton>(browser.gameObject, out browser.ServerButton);
            status.SiteList = browser;
            // With sub-sites present, the client waits in the selecting state with the site
            // browser open, and each site's text becomes a row label.
            Assert.True(Scene.Until(() => c.Connection == ARDIServer.ConnectionStatus.selecting && browser.IsOpen));
            Assert.Equal("You need to choose a site", status.Status.text);
            Assert.Equal(new[] { "North Works", "South Works" }, Labels(browser.ServerList, browser.ServerButton));

            // The north row is found by its ServerURL ending "/s/north". After it is opened, the
            // client takes the site's text as its name and the server address plus "/s/north" as
            // its WebURL.
            UISiteButton north = browser.ServerList.GetComponentsInChildren<UISiteButton>().First(u => u.ServerURL.EndsWith("/s/north"));
            north.Brw = browser;
            Assert.DoesNotContain("pumps4ever", Scene.Log(north.OpenServer));
            Assert.True(Scene.Until(() => c.FriendlyName == "North Works"));
            Assert.Equal(ARDIServer.ConnectionStatus.connected, c.Connection);
            Assert.Equal("127.0.0.1:" + s.WebPort + "/s/north", c.WebURL);
            Assert.True(Scene.Until(() => c.ARDIProperties.Count > 0));
        }
    }

    [Fact]
    public void AnEnvironmentIsChosenOnceConnected()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            AssetBrowser envs = Panel<AssetBrowser>("Environments");
            envs.AssetList = List<UIAssetButton>(envs.gameObject, out envs.AssetButton);
            // Counts OnConnected: once when the connection comes up, again when an environment is
            // picked, and a third time after reconnecting.
            int connected = 0;
            c.OnConnected.AddListener(() => connected++);
            Assert.True(Scene.Until(() => connected == 1));
            Assert.Equal(new[] { "Riverside Treatment Works", "Northgate Pumping Station" }, Labels(envs.AssetList, envs.AssetButton));
            // Picking the row with ARDIID 2 sets EnvironmentAsset to 2 and raises OnConnected at
            // once, with no wait.
            envs.AssetList.GetComponentsInChildren<UIAssetButton>().Single(b => b.ARDIID == 2).SelectAsset();
            Assert.Equal(2, c.EnvironmentAsset);
            Assert.Equal(2, connected);
            envs.gameObject.SetActive(true);
            c.Connect("127.0.0.1:" + s.WebPort);
            Assert.True(Scene.Until(() => connected == 3));
            // Cancelling the environment panel leaves the client disconnected.
            envs.Cancel();
            Assert.False(c.Connected);
        }
    }

    [Fact]
    public void ANewerClientBuildIsOffered()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            ServerStatus status = Panel<ServerStatus>("ServerStatus");
            status.VersionText = status.gameObject.AddComponent<Text>();
            status.NewVersion = new GameObject("NewVersion");
            status.NewVersion.AddComponent<URLButton>();
            status.ConDetails = Panel<UITransition>("Details");
            status.ClientName = "ARDI-VE";
            status.BuildNo = 200;
            status.Version = "2.4";
            // The wait ends once the server supplies a link. That link names build 210 for this
            // client name, newer than the 200 set above, and NewVersion is shown; the version text
            // joins Version and BuildNo as "2.4 200".
            Assert.True(Scene.Until(() => status.NewVersion.GetComponent<URLButton>().URL != ""));
            Assert.Equal("2.4 200", status.VersionText.text);
            Assert.True(status.NewVersion.activeSelf);
            Assert.Equal("http://127.0.0.1/clients/ARDI-VE-210.zip", status.NewVersion.GetComponent<URLButton>().URL);
        }
    }

    [Fact]
    public void TabsOpenOneAtATimeAndEscapeClosesIt()
    {
        Scene.Offline();
        UITransition a = Panel<UITransition>("A"), b = Panel<UITransition>("B");
        ToggleSet tabs = new GameObject("Tabs").AddComponent<ToggleSet>();
        tabs.Toggles = new[] { new ToggleSet.ToggleButton { UIElement = a, Name = "A", Img = new GameObject("ImgA").AddComponent<Image>() },
                               new ToggleSet.ToggleButton { UIElement = b, Name = "B", Img = new GameObject("ImgB").AddComponent<Image>() } };
        // Toggling to A opens it with its Animator's "In" flag set; toggling to B then closes A.
        tabs.ToggleTo("A");
        Assert.True(a.IsOpen && a.GetComponent<Animator>().GetBool("In"));
        tabs.ToggleTo("B");
        Assert.False(a.IsOpen);
        Assert.True(b.IsOpen);
        // Escape returns true when it closed an open tab and false when none was open.
        // OpenByDefault reopens A within a frame without any toggle.
        Assert.True(tabs.Escape());
        Assert.False(b.IsOpen);
        Assert.False(tabs.Escape());
        a.OpenByDefault = true;
        Scene.Frames(1);
        Assert.True(a.IsOpen);
    }

    [Fact]
    public void SmallPanelScriptsDoTheirOneThing()
    {
        Scene.Offline();
        GameObject menu = new GameObject("SubMenu");
        // The prefab is inactive, yet OpenMenu places an active copy as InfoParent's only child.
        menu.SetActive(false);
        OpenSubMenu opener = new GameObject("More").AddComponent<OpenSubMenu>();
        opener.SubMenuPrefab = menu;
        opener.InfoParent = new GameObject("Info");
        opener.OpenMenu();
        Assert.Equal(1, opener.InfoParent.transform.childCount);
        Assert.True(opener.InfoParent.transform.GetChild(0).gameObject.activeSelf);

        SelfDestruct toast = new GameObject("Toast").AddComponent<SelfDestruct>();
        toast.SetTimeout(0.05f);
        // !toast uses Unity's null check, which is true once the object is destroyed.
        Assert.True(Scene.Until(() => !toast));

        InputField first = new GameObject("First").AddComponent<InputField>();
        InputField second = new GameObject("Second").AddComponent<InputField>();
        second.transform.position = new Vector3(0, -30, 0);
        new GameObject("Tabber").AddComponent<TabToNextField>();
        Scene.Frames(1);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(first.gameObject);
        // Second sits below First. Tab is held in Input.down for exactly one frame, after which
        // selection and focus must be on Second.
        Input.down.Add(KeyCode.Tab);
        Scene.Frames(1);
        Input.down.Clear();
        Assert.Same(second.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        Assert.True(second.isFocused);

        GameObject overlay = new GameObject("Overlay");
        overlay.transform.SetParent(new GameObject("Holder").AddComponent<AROverlayInstance>().transform);
        DestroyButton close = new GameObject("Close").AddComponent<DestroyButton>();
        close.ToDestroy = overlay;
        close.DestroyObject();
        // Destruction only shows after a frame, hence the wait before the check.
        Scene.Frames(1);
        Assert.False(overlay);

        GameObject row = new GameObject("Row");
        Text point = new GameObject("PointName").AddComponent<Text>();
        point.transform.SetParent(row.transform);
        UIItemSelect select = new GameObject("Select").AddComponent<UIItemSelect>();
        CollabConnection.Instance = Object.FindObjectOfType<CollabConnection>();
        // Selecting a row colours its PointName text red; selecting the same row again turns it
        // white and clears SelectedItem.
        select.SetSelection(row);
        Assert.Equal(Color.red, point.color);
        select.SetSelection(row);
        Assert.Equal(Color.white, point.color);
        Assert.Null(select.SelectedItem);

        UILoadingScreen loading = new GameObject("Loading").AddComponent<UILoadingScreen>();
        loading.Target = new GameObject("Eye");
        loading.Target.transform.position = new Vector3(0, 0, 5);
        loading.FlatLoadingText = new GameObject("Flat").AddComponent<Text>();
        loading.VRLoadingText = new GameObject("VR").AddComponent<Text>();
        loading.FlatLoadingText.text = "Loading 40%";
        // After one frame the VR text must match the flat text.
        Scene.Frames(1);
        Assert.Equal("Loading 40%", loading.VRLoadingText.text);
    }
}
