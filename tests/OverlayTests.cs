/*
 * Tests the asset overlay and its helpers: AR2DElement filling a panel from live server data,
 * AR2DCanvas placing registered UI at its object's screen position, IconList showing an alarm
 * icon, and PopupListMenu reporting clicks. Overlay builds the element's hierarchy by child name:
 * a base, loading and error panels, an inactive panel prefab with its icons, and an inactive
 * Templates object holding one row per property type. Row gives each child the component its name
 * implies, and Value finds a row's value text.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The asset information overlay, with its prefab and row templates as the scene holds them.
public class OverlayTests
{

    static GameObject Row(GameObject templates, string type, params string[] children)
    {
        // The row object is named after its property type, and each child gets a component chosen
        // by its name.
        GameObject row = Scene.Child(templates, type);
        foreach (string c in children)
        {
            GameObject g = Scene.Child(row, c);
            if (c == "FieldName" || c == "Value" || c == "Text") g.AddComponent<Text>();
            if (c == "InfoButton" || c == "BGImage") g.AddComponent<URLButton>();
            // Pin buttons carry both a Button and a PinThis.
            if (c == "PinButton") g.AddComponent<Button>().gameObject.AddComponent<PinThis>();
            if (c == "FGImage") g.AddComponent<Image>();
        }
        return row;
    }

    static AR2DElement Overlay()
    {
        AR2DElement e = new GameObject("Overlay", typeof(RectTransform)).AddComponent<AR2DElement>();
        e.BaseObject = Scene.Child(e.gameObject, "Base");
        e.Loading = Scene.Child(e.gameObject, "Loading");
        // Loading and Error start hidden, so their display can only come from the element.
        e.Loading.SetActive(false);
        e.Error = Scene.Child(e.gameObject, "Error");
        Scene.Child(Scene.Child(e.Error, "Box"), "Title");
        // The error panel's first child is Box, which gets the Image; Message under it gets the
        // Text for the error text.
        e.Error.transform.GetChild(0).gameObject.AddComponent<Image>();
        Scene.Child(e.Error.transform.GetChild(0).gameObject, "Message").AddComponent<Text>();
        e.Error.SetActive(false);

        GameObject p = e.Prefab = Scene.Child(e.gameObject, "Panel");
        foreach (string t in new[] { "Heading", "FullName", "Description" }) Scene.Child(p, t).AddComponent<Text>();
        foreach (string t in new[] { "Details", "Lock", "Panel", "ScrollRegion" }) Scene.Child(p, t);
        UIVerticalManager vm = p.AddComponent<UIVerticalManager>();
        vm.ExpandScroller = Scene.Child(p, "Scroller");
        vm.ExpandBackground = Scene.Child(p, "Background");
        IconList icons = p.AddComponent<IconList>();
        icons.AlertObject = Scene.Child(p, "Alert", typeof(URLButton));
        icons.USAlertObject = Scene.Child(p, "UpstreamAlert", typeof(URLButton));
        icons.IsolatedObject = Scene.Child(p, "Isolated", typeof(URLButton), typeof(Image));
        Scene.Child(icons.IsolatedObject, "Icon").AddComponent<Image>();
        icons.ZeroEnergyObject = Scene.Child(p, "ZeroEnergy", typeof(URLButton), typeof(Image));
        // The panel prefab stays inactive, and it is only copied.
        p.SetActive(false);

        e.Templates = Scene.Child(e.gameObject, "Templates");
        Row(e.Templates, "MEASUREMENT", "FieldName", "Value", "InfoButton", "PinButton");
        Row(e.Templates, "STATUS", "FieldName", "Value", "PinButton", "BGImage", "FGImage");
        Row(e.Templates, "TAG", "FieldName");
        Row(e.Templates, "TEXT", "Value");
        Row(e.Templates, "SECTION", "Text");
        Row(e.Templates, "REFERENCESECTION", "Text");
        // Templates are hidden so that only the row copies placed under BaseObject are seen.
        e.Templates.SetActive(false);
        return e;
    }

    /// <summary>
    /// Takes the first transform with the row's name that has a Value child and returns that
    /// child's Text; First throws if there is none.
    /// </summary>
    static Text Value(AR2DElement e, string row) { return e.BaseObject.GetComponentsInChildren<Transform>().First(t => t.name == row && t.Find("Value")).Find("Value").GetComponent<Text>(); }

    [Fact]
    public void AnAssetShowsItsLivePropertiesAndTheirChanges()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            Time.timeScale = 10f;
            AR2DElement e = Overlay();
            // The wait needs both a connection and the property list before the asset is shown.
            Assert.True(Scene.Until(() => c.Connected && c.ARDIProperties.Count > 0));
            // Setting the id and calling Refresh is the order that shows an asset.
            e.ActiveARDIID = 101;
            e.Refresh();
            Assert.True(Scene.Until(() => e.BaseObject.GetComponentsInChildren<Text>().Any(t => t.text == "Pump 101")));
            // Measurements carry their unit, as in "18.5 C".
            Assert.Equal("18.5 C", Value(e, "Temperature").text);
            Assert.Equal("Running", Value(e, "Status").text);
            Assert.Equal("Notes: Inspected in November", Value(e, "Notes").text);
            Assert.Contains(e.BaseObject.GetComponentsInChildren<Text>(), t => t.text == "PMP-101");
            Assert.Contains(e.BaseObject.GetComponentsInChildren<Text>(), t => t.text == "Riverside Treatment Works / Raw Water /");
            PinThis pin = e.BaseObject.GetComponentsInChildren<PinThis>().First(p => p.Code == "101:1:measurement");
            Assert.Equal("Pump 101 Temperature", pin.PropertyName);
            IconList icons = e.BaseObject.GetComponentInChildren<IconList>();
            Assert.True(icons.USAlertObject.activeSelf);
            Assert.EndsWith("/activealerts/101", icons.USAlertObject.GetComponent<URLButton>().URL);

            s.Live.SetValue("101:1:measurement", "21.25");
            s.Live.SetValue("101:4:state", "0");
            // 21.25 is shown to one decimal as "21.3 C", and state "0" reads "Stopped".
            Assert.True(Scene.Until(() => Value(e, "Temperature").text == "21.3 C" && Value(e, "Status").text == "Stopped"));
            // The site's display colours for Status (zero #CC3333).
            Image state = e.BaseObject.GetComponentsInChildren<Transform>().First(t => t.name == "Status" && t.Find("FGImage")).Find("FGImage").GetComponent<Image>();
            // The hex values become floats: 0xCC / 255 = 0.8 and 0x33 / 255 = 0.2.
            Assert.True(Scene.Until(() => state.color == new Color(0xCC / 255f, 0x33 / 255f, 0x33 / 255f, 1f)));

            // The event payload is split by '>' and names asset 101; the Notes row follows the new
            // text.
            s.Live.Event("pchange", "101>7>Checked today");
            Assert.True(Scene.Until(() => Value(e, "Notes").text == "Notes: Checked today"));
        }
    }

    [Fact]
    public void AnUnknownAssetShowsTheErrorPanel()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            AR2DElement e = Overlay();
            Assert.True(Scene.Until(() => c.Connected));
            // An id the server does not know makes the error panel show the message with that id.
            e.ActiveARDIID = 999;
            e.Refresh();
            Assert.True(Scene.Until(() => Object.FindObjectsOfType<Text>().Any(t => t.text == "No asset with id 999 (Tag # 999)")));
        }
    }

    [Fact]
    public void OverlaysFollowTheirObjectsOnScreen()
    {
        Scene.Offline();
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.AddComponent<AR2DCanvas>();
        // The canvas expects a child named ReplicationCanvasWorking.
        Scene.Child(canvas, "ReplicationCanvasWorking");
        Scene.Frames(1);
        GameObject pump = new GameObject("Pump");
        pump.transform.position = new Vector3(0, 0, 10);
        GameObject label = new GameObject("Label", typeof(RectTransform));
        // A face registered first has no element until the canvas's next update.
        GameObject tank = new GameObject("Tank");
        // The tank is registered with a face whose SetOverlay does nothing, before the pump.
        AR2DCanvas.Register(tank, new Face());
        AR2DCanvas.Register(pump, label, Vector3.zero);
        // The registry answers which object a label belongs to straight away, before any frame
        // runs.
        Assert.Same(pump, AR2DCanvas.GetParentFor(label));
        Scene.Frames(2);
        Vector3 screen = Camera.main.WorldToScreenPoint(pump.transform.position);
        // After two frames the label's x and y match the pump's screen point to one decimal place.
        Assert.Equal(screen.x, label.transform.position.x, 1);
        Assert.Equal(screen.y, label.transform.position.y, 1);
        // Both objects are unregistered through the static API, so their registrations end with
        // the test.
        AR2DCanvas.Unregister(pump);
        AR2DCanvas.Unregister(tank);
    }

    /// <summary>
    /// The smallest IAR2D: it takes the overlay and does nothing with it.
    /// </summary>
    class Face : IAR2D { public void SetOverlay(GameObject G) { } }

    // An alarm that comes on shows its icon, with or without a sound to play.
    [Fact]
    public void AnAlarmShowsItsIcon()
    {
        Scene.Offline();
        IconList icons = Overlay().Prefab.GetComponent<IconList>();
        icons.gameObject.SetActive(true);
        // The alert icon starts hidden, so showing it can only come from the alarm.
        icons.AlertObject.SetActive(false);
        SharedVariable alarm = icons.gameObject.AddComponent<SharedVariable>();
        alarm.Value = "0";
        // The alarm is registered at "0", and one frame passes before it changes, so the icon
        // shows only when the value changes.
        icons.AddAlarmProperty(alarm);
        Scene.Frames(1);
        alarm.Value = "1";
        Scene.Frames(1);
        Assert.True(icons.AlertObject.activeSelf);
    }

    [Fact]
    public void APopupListMenuHandsTheClickedItemToItsHandler()
    {
        Scene.Offline();
        GameObject menu = new GameObject("Menu", typeof(RectTransform));
        PopupListMenu list = menu.AddComponent<PopupListMenu>();
        list.Panel = Scene.Child(menu, "Panel");
        Scene.Child(list.Panel, "Heading").AddComponent<Text>();
        GameObject content = Scene.Child(list.Panel, "Content");
        list.ListItem = Scene.Child(content, "StyleButton", typeof(Button), typeof(PopupMenuButton));
        Scene.Child(list.ListItem, "Name").AddComponent<Text>();
        list.ScrollBar = Scene.Child(menu, "Scroll", typeof(Scrollbar));
        // Each item is "label#code"; the handler gets the item's index and the part after '#'.
        list.Items.AddRange(new[] { "Open#open", "Trend#trend" });
        string got = null;
        list.ClickHandler = (i, code) => got = i + ":" + code;
        list.PopupAt(10, 10, PopupListMenu.AppearOnSide.left, new GameObject("Anchor", typeof(RectTransform)), "Pump 101");
        Scene.Frames(1);
        // The template button is excluded, since it sits under the content beside its copies.
        PopupMenuButton[] buttons = content.GetComponentsInChildren<PopupMenuButton>().Where(b => b.gameObject != list.ListItem).ToArray();
        Assert.Equal(3, buttons.Length);
        // Clicking the second button hands index 1 and "trend" to the handler, and the menu then
        // hides.
        buttons[1].GetComponent<Button>().OnPointerClick(null);
        Assert.Equal("1:trend", got);
        Assert.False(menu.activeSelf);
    }
}
