/*
 * Drives the pin panel and the change recorder against a local test server. Board builds the pin
 * panel as its prefab lays it out, and Panel connects a client at twenty times speed and waits for
 * the connection. PinnedValue finds the value behind a pinned row by its field name.
 * RecordingTests checks that a live value written while recording ends up in the recorder's file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PinTests
{

    /// <summary>
    /// dss returns the client's DynamicServerSource, so a test can bind its own variables through
    /// it.
    /// </summary>
    static PinList Panel(ArdiServer.Server s, out DynamicServerSource dss)
    {
        ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
        Time.timeScale = 20f;
        dss = c.GetComponent<DynamicServerSource>();
        PinList pins = Board();
        Assert.True(Scene.Until(() => c.Connected));
        return pins;
    }

    // The pin panel as its prefab holds it: a template row with its field name, value and buttons.
    internal static PinList Board()
    {
        GameObject panel = new GameObject("PinPanel", typeof(RectTransform));
        panel.AddComponent<Animator>();
        PinList pins = panel.AddComponent<PinList>();
        GameObject interior = Scene.Child(Scene.Child(panel, "ScrollList"), "Interior");
        // Row is the template: PinnedValue searches its siblings under Interior and skips the
        // template itself.
        GameObject row = pins.ToDuplicate = Scene.Child(interior, "Row");
        Scene.Child(row, "FieldName").AddComponent<Text>();
        Scene.Child(row, "Value");
        Scene.Child(row, "InfoButton").AddComponent<Button>().gameObject.AddComponent<PinThis>();
        Scene.Child(row, "RescanButton");
        pins.Toggles = new GameObject("Tabs").AddComponent<ToggleSet>();
        // The single tab's element is the pin list itself; adding a pin is expected to leave the
        // list open.
        pins.Toggles.Toggles = new[] { new ToggleSet.ToggleButton { UIElement = pins, Name = "Pins", Img = new GameObject("Tab").AddComponent<Image>() } };
        return pins;
    }

    internal static SharedVariable PinnedValue(PinList pins, string name)
    {
        // Returns null when no row has that field name, which is how the toggle test sees a pin
        // removed.
        foreach (Transform row in pins.ToDuplicate.transform.parent)
            if (row.gameObject != pins.ToDuplicate && row.Find("FieldName").GetComponent<Text>().text == name)
                return row.Find("Value").GetComponent<SharedVariable>();
        return null;
    }

    [Fact]
    public void APinnedValueKeepsFollowingThePlant()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            PinList pins = Panel(s, out _);
            PinList.AddPin("Pump 101 Temperature", "101:1:measurement", "{0:0.0} C", "101");
            SharedVariable v = PinnedValue(pins, "Pump 101 Temperature");
            Assert.True(pins.IsOpen);
            // The server's first value for this code is 18.5, shown as "18.5 C" under "{0:0.0} C";
            // a later server change to 20 is followed.
            Assert.True(Scene.Until(() => v.Value == "18.5"));
            Assert.Equal("18.5 C", v.AsString());
            s.Live.SetValue("101:1:measurement", "20");
            Assert.True(Scene.Until(() => v.Value == "20"));
        }
    }

    [Fact]
    public void APinButtonPinsWhatItWasGiven()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            PinList pins = Panel(s, out _);
            PinThis button = new GameObject("PinButton").AddComponent<Button>().gameObject.AddComponent<PinThis>();
            button.PropertyName = "Pump 102 Flow";
            button.Code = "102:3:measurement";
            button.Format = "{0:0} l/s";
            Scene.Frames(1);
            // The click goes straight to the Button with null event data. The pinned 56.75 then
            // shows as "57 l/s" under "{0:0} l/s".
            button.GetComponent<Button>().OnPointerClick(null);
            SharedVariable v = PinnedValue(pins, "Pump 102 Flow");
            Assert.True(Scene.Until(() => v.Value == "56.75"));
            Assert.Equal("57 l/s", v.AsString());
        }
    }

    [Fact]
    public void APinToggleAddsThenRemovesTheVariablesPin()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            PinList pins = Panel(s, out DynamicServerSource dss);
            SharedVariable state = Scene.Var("Pump102", "Pump 102 State", "");
            dss.AddData(state, "102:4:state");
            PinButton toggle = new GameObject("Toggle").AddComponent<PinButton>();
            toggle.Var = state;
            // The same call adds the pin and then removes it; the removal shows only after a
            // frame.
            toggle.PinToggle();
            Assert.NotNull(PinnedValue(pins, "Pump 102 State"));
            toggle.PinToggle();
            Scene.Frames(1);
            Assert.Null(PinnedValue(pins, "Pump 102 State"));
        }
    }
}

public class RecordingTests
{
    [Fact]
    public void LiveValuesAreWrittenWhileRecording()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            Time.timeScale = 20f;
            DataChangeRecorder recorder = c.GetComponent<DataChangeRecorder>();
            Assert.True(Scene.Until(() => c.Connected));
            // Recording starts once connected. After stopping, the file must hold an animatedata
            // entry with asset 101, property 1 and value 17, matching the first two fields of
            // "101:1:measurement".
            recorder.Recording = true;
            c.GetComponent<DynamicServerSource>().AddData(Scene.Var("Pump", "Temperature", ""), "101:1:measurement");
            s.Live.SetValue("101:1:measurement", "17");
            Assert.True(Scene.Until(() => InteractionSystem.GetValue("Pump.Temperature") == "17"));
            recorder.Recording = false;
            Assert.Contains("<animatedata asset=\"101\" property=\"1\" value=\"17\" duration=\"1\"/>", File.ReadAllText(recorder.Filename));
        }
    }
}
