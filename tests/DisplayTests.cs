/*
 * Tests display modes, which recolour visualised assets by the value of a named SharedVariable,
 * together with areas of effect and the ShaderHistory and FaderSystem that decide which material,
 * colour or visibility an object shows. Most tests call Assets, which loads the offline scene,
 * keeps its DisplayModeBase in the static modes field, builds one cube per given value and
 * installs two mode definitions. A test then selects a mode by setting ModeName and polls until
 * the material's _Level or _Tint settles, since modes change over several frames. ShadingTests
 * checks priority-ranked assignments through ShaderHistory and the fader's fade-all-but behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Display modes colour the visualised assets by their live values.
public class DisplayTests
{
    /// <summary>
    /// Lets each test reach the scene's DisplayModeBase; reassigned by every call to Assets and by
    /// the additional-data test.
    /// </summary>
    static DisplayModeBase modes;

    // A few visualised assets in front of the camera, each with an Identity, a renderer and a Temperature.
    static Renderer[] Assets(params float[] values)
    {
        modes = Scene.Offline().GetComponent<DisplayModeBase>();
        // Speeds up time so mode transitions finish in fewer frames.
        Time.timeScale = 5f;
        List<Renderer> r = new List<Renderer>();
        GameObject plant = new GameObject("Plant");
        for (int i = 0; i < values.Length; i++)
        {
            GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.transform.SetParent(plant.transform);
            g.name = "Tank" + i;
            g.tag = "Visualisation";
            // Cubes sit 2 units apart along X at z 10, so three values give x -2, 0 and 2.
            g.transform.position = new Vector3(i * 2 - 2, 0, 10);
            // IDs count up from 200, so each asset has its own ARDIID.
            g.AddComponent<Identity>().ARDIID = 200 + i;
            SharedVariable v = g.AddComponent<SharedVariable>();
            v.Name = "Temperature";
            v.Value = values[i].ToString();
            // The format supplies the unit seen in the Range strings asserted later, such as "0 C
            // - 40 C".
            v.Format = "{0} C";
            r.Add(g.GetComponent<Renderer>());
        }
        // Mode 0, Temperature, uses the zeroup range style and hotkey F; mode 1, Status, has a
        // locked range of 0 to 4. Tests change mode 0 in place before selecting it.
        modes.DisplayModes = new[]
        {
            new DisplayModeInfo { Name = "Temperature", Title = "Temperature", Hotkey = KeyCode.F, RangeStyle = DisplayModeInfo.RangeType.zeroup },
            new DisplayModeInfo { Name = "Status", Hotkey = KeyCode.G, RangeStyle = DisplayModeInfo.RangeType.lockedrange, DefaultRange = new Vector2(0, 4) },
        };
        return r.ToArray();
    }

    /// <summary>
    /// _Level is where the asset's value sits in the mode's range, 0 at the bottom and 1 at the
    /// top, as the tests below trace.
    /// </summary>
    static float Level(Renderer r) { return r.materials[0].GetFloat("_Level"); }

    [Fact]
    public void AModeColoursEachAssetByItsValue()
    {
        Renderer[] tanks = Assets(10, 20, 40);
        modes.ModeName = "Temperature";
        // With zeroup the range runs from 0 up to the highest value, 40, so the levels are 10/40 =
        // 0.25, 20/40 = 0.5 and 40/40 = 1; the wait is on the top tank with a tolerance because
        // levels settle over frames.
        Assert.True(Scene.Until(() => modes.Active && Mathf.Abs(Level(tanks[2]) - 1f) < 0.005f));
        Assert.Equal("0 C - 40 C", modes.Range);
        Assert.StartsWith("Variable", tanks[0].materials[0].name);
        Assert.Equal(0.25f, Level(tanks[0]), 2);
        Assert.Equal(0.5f, Level(tanks[1]), 2);
        // An active mode registers itself with Escapable.
        Assert.True(Escapable.Contains(modes));

        // Set changes the live value without changing the range, which still tops out at 40, so
        // the middle tank moves to 30/40 = 0.75.
        tanks[1].GetComponent<SharedVariable>().Set("30");
        Assert.True(Scene.Until(() => Mathf.Abs(Level(tanks[1]) - 0.75f) < 0.01f));

        modes.ModeName = "None";
        Assert.True(Scene.Until(() => !modes.Active));
    }

    [Fact]
    public void WithoutReplacingOthersEachAssetKeepsItsOwnLevel()
    {
        Renderer[] tanks = Assets(20, 40);
        // With ReplaceOthers off each asset still gets its own level: 20/40 = 0.5 and 40/40 = 1.
        modes.DisplayModes[0].ReplaceOthers = false;
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Active && Mathf.Abs(Level(tanks[1]) - 1f) < 0.005f));
        Assert.Equal(0.5f, Level(tanks[0]), 2);
    }

    [Fact]
    public void AnAreaOfEffectOnAVisualisedAssetFollowsItsLevel()
    {
        Renderer[] tanks = Assets(10, 40);
        // An AreaOfEffect on an asset takes that asset's level as its Value, here 10/40 = 0.25.
        AreaOfEffect area = tanks[0].gameObject.AddComponent<AreaOfEffect>();
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Active && Mathf.Abs(area.Value - 0.25f) < 0.005f));
        // The area is the asset's own: leaving the mode keeps it.
        modes.ModeName = "None";
        Assert.True(Scene.Until(() => !modes.Active));
        // One more frame lets any destruction caused by leaving the mode happen before the area is
        // checked.
        Scene.Frames(1);
        Assert.True(area);
    }

    // Without a history playback beside it, a differential scale goes back to the normal one.
    [Fact]
    public void WithoutPlaybackADifferentialScaleReturnsToNormal()
    {
        Assets(10, 20);
        // With the history playback removed there is nothing for a differential scale to compare
        // with, and the mode turns Differential back off.
        Object.DestroyImmediate(modes.GetComponent<ARDIHistoryPlayback>());
        modes.DisplayModes[0].Overlay = DisplayModeInfo.OverlayMode.scale;
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Active));
        modes.Differential = true;
        Assert.True(Scene.Until(() => !modes.Differential));
    }

    [Fact]
    public void ShowingEverythingFinishesItsTransition()
    {
        Assets(10);
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Active));
        // SetEverything starts a transition at once, and it must end on a later frame.
        modes.SetEverything("Everything");
        Assert.True(modes.Transitioning);
        Assert.True(Scene.Until(() => !modes.Transitioning));
    }

    [Fact]
    public void AHotkeySwitchesTheModeOnAndOff()
    {
        Renderer[] tanks = Assets(1, 2);
        Scene.Frames(1);
        // Input.down holds the keys pressed this frame and is cleared after one frame, so F counts
        // as a single press; the second press switches the mode back to None.
        Input.down.Add(KeyCode.F);
        Scene.Frames(1);
        Input.down.Clear();
        Assert.Equal("Temperature", modes.ModeName);
        Assert.True(Scene.Until(() => modes.Active && Level(tanks[1]) > 0.99f));
        Input.down.Add(KeyCode.F);
        Scene.Frames(1);
        Input.down.Clear();
        Assert.Equal("None", modes.ModeName);
        Assert.True(Scene.Until(() => !modes.Active));
    }

    /// <summary>
    /// Each row gives a range style, the two asset values and the Range expected with a default of
    /// 0 to 100: zerodown runs from the lowest value up to 0, fixedrange spans the values,
    /// lockedrange keeps the default, and zerocenter is symmetric about 0 using the larger
    /// magnitude, 20.
    /// </summary>
    [Theory]
    [InlineData(DisplayModeInfo.RangeType.zerodown, -20f, -5f, "-20 C - 0 C")]
    [InlineData(DisplayModeInfo.RangeType.fixedrange, 10f, 30f, "10 C - 30 C")]
    [InlineData(DisplayModeInfo.RangeType.lockedrange, 10f, 30f, "0 C - 100 C")]
    [InlineData(DisplayModeInfo.RangeType.zerocenter, -5f, 20f, "-20 C - 20 C")]
    public void RangeStylesSetTheScale(DisplayModeInfo.RangeType style, float low, float high, string range)
    {
        Assets(low, high);
        modes.DisplayModes[0].RangeStyle = style;
        modes.DisplayModes[0].DefaultRange = new Vector2(0, 100);
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Range == range));
    }

    [Fact]
    public void ALockedRangeHoldsUntilAutoRange()
    {
        Renderer[] tanks = Assets(10, 30);
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Range == "0 C - 30 C"));
        // LockRange fixes the scale at 0 to 60, so the tank at 30 falls to 0.5; AutoRange goes
        // back to the range taken from the values.
        modes.LockRange(0, 60);
        Assert.True(Scene.Until(() => Mathf.Abs(Level(tanks[1]) - 0.5f) < 0.005f));
        Assert.Equal("0 C - 60 C", modes.Range);
        modes.AutoRange();
        Assert.True(Scene.Until(() => modes.Range == "0 C - 30 C"));
    }

    [Fact]
    public void AnEnumeratedModeTintsByTableAndListsItsLegend()
    {
        Renderer[] tanks = Assets(0, 2);
        // The table maps values to labels and colours; tanks at 0 and 2 take the colours of
        // entries 0 and 2 as their _Tint.
        ColourLookupTable table = new ColourLookupTable();
        table.Set(0, "Stopped", ColourLookupTable.GetDefaultColor(0));
        table.Set(2, "Running", ColourLookupTable.GetDefaultColor(7));
        modes.DisplayModes[0].ColourLookup = table;
        // A minimal legend layout: LegendBox holds Rows, whose child Row, with an Image and a
        // Label Text, is the template the legend fills its rows from.
        GameObject box = new GameObject("LegendBox", typeof(RectTransform));
        GameObject rows = new GameObject("Rows", typeof(RectTransform));
        rows.transform.SetParent(box.transform);
        GameObject row = new GameObject("Row", typeof(RectTransform));
        row.transform.SetParent(rows.transform);
        row.AddComponent<Image>();
        new GameObject("Label").AddComponent<Text>().transform.SetParent(row.transform);
        DisplayModeLegend legend = box.AddComponent<DisplayModeLegend>();
        legend.LegendBase = row;
        modes.Legends = new[] { legend };
        modes.ModeName = "Temperature";
        Assert.True(Scene.Until(() => modes.Active && tanks[1].materials[0].GetColor("_Tint") == (Color)ColourLookupTable.GetDefaultColor(7)));
        Assert.Equal((Color)ColourLookupTable.GetDefaultColor(0), tanks[0].materials[0].GetColor("_Tint"));
        // Labels skips empty Text, so only filled rows are compared; the legend lists the entries
        // in the table's order.
        Assert.Equal(new[] { "Stopped", "Running" }, Labels(rows));

        // In differential mode the legend shows change labels instead of the table entries, once
        // refreshed and given a frame.
        legend.Differential = true;
        legend.Refresh();
        Scene.Frames(1);
        Assert.Equal(new[] { "No Change", "Changed" }, Labels(rows));
    }

    static IEnumerable<string> Labels(GameObject rows) { return rows.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != ""); }

    [Fact]
    public void ACustomModeColoursByItsExpression()
    {
        Renderer[] tanks = Assets(10, 20);
        foreach (Renderer r in tanks)
        {
            SharedVariable f = r.gameObject.AddComponent<SharedVariable>();
            f.Name = "Flow";
            f.Value = "2";
        }
        // The expression multiplies Temperature by Flow per asset, 10 x 2 = 20 and 20 x 2 = 40,
        // and the Range spans those results.
        modes.CustomDisplayMode("Heat", new[]
        {
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "Temperature"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "x"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "Flow"),
        });
        Assert.True(Scene.Until(() => modes.Active && modes.Range == "20 C - 40 C"));

        // With no elements GetSingleValue aggregates each given variable's value: the Temperatures
        // 10 and 20 average 15 and have a maximum of 20. With Temperature * Flow as elements, the
        // second tank's two variables give 20 x 2 = 40.
        Sampler avg = new Sampler { Aggregator = Sampler.AggregatorType.Avg, Elements = new List<Sampler.CalcElement>() };
        SharedVariable[] both = tanks.Select(t => t.GetComponent<SharedVariable>()).ToArray();
        Assert.Equal(15f, avg.GetSingleValue(both));
        avg.Aggregator = Sampler.AggregatorType.Max;
        Assert.Equal(20f, avg.GetSingleValue(both));
        avg.Elements.AddRange(new[] { new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "Temperature"), new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "*"), new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "Flow") });
        Assert.Equal(40f, avg.GetSingleValue(tanks[1].GetComponents<SharedVariable>()));
    }

    [Fact]
    public void AModeWithAdditionalDataFetchesItFromTheServer()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
            modes = c.GetComponent<DisplayModeBase>();
            // AdditionalData makes the mode request extra per-asset values from the server once
            // selected; it is selected only after properties arrive, and the request URL carries
            // the property number and a time.
            modes.DisplayModes = new[] { new DisplayModeInfo { Name = "Temperature", AdditionalData = true } };
            Assert.True(Scene.Until(() => c.ARDIProperties.Count > 0));
            modes.ModeName = "Temperature";
            Assert.True(Scene.Until(() => modes.Active));
            Assert.Contains("<value asset=\"101\" node=\"measurement\">18.5</value>", modes.LastAdditionalData);
            Assert.Contains("prop=1&time=0", modes.LastAdditionalDataURL);
        }
    }

    // A tetrahedron and its mirror image (the fourth corner on either side of the plane of the first three), each
    // corner with its own value: the hull has the four corners, four faces, and each corner's colour is its value.
    [Theory]
    [InlineData(2f)]
    [InlineData(-2f)]
    public void AreasOfEffectBecomeSpheresAndHulls(float fourth)
    {
        Renderer[] tanks = Assets(10);
        AOEEngine engine = modes.AOERenderer;
        // A lone area placed far from the four probes; the assert below expects a radius sphere
        // with index 0 or 1.
        AreaOfEffect lone = new GameObject("Lone").AddComponent<AreaOfEffect>();
        lone.transform.position = new Vector3(50, 0, 0);
        lone.Size = 2f;
        Vector3[] corners = { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, fourth) };
        for (int i = 0; i < corners.Length; i++)
        {
            AreaOfEffect a = new GameObject("Probe").AddComponent<AreaOfEffect>();
            a.transform.position = corners[i];
            a.Size = 3f;
            a.Value = 0.1f * (i + 1);
        }
        // Size offsets are off so hull vertices sit exactly at the probe positions, letting
        // IndexOf find each vertex among the corners.
        engine.ApplySizeOffsets = false;
        engine.enabled = true;
        Assert.True(GameObject.Find("AOE Radius Sphere #0") || GameObject.Find("AOE Radius Sphere #1"));
        Mesh hull = Object.FindObjectsOfType<AOESlicer>().Single().GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(4, hull.vertexCount);
        // A tetrahedron has 4 faces of 3 indices each; each vertex's red channel carries its
        // probe's value, 0.1 for the first corner up to 0.4 for the fourth.
        Assert.Equal(4 * 3, hull.triangles.Length);
        for (int v = 0; v < 4; v++)
            Assert.Equal(0.1f * (System.Array.IndexOf(corners, hull.vertices[v]) + 1), hull.colors[v].r, 3);
        // Disabling the engine removes the slicer objects by the next frame.
        engine.enabled = false;
        Scene.Frames(1);
        Assert.Empty(Object.FindObjectsOfType<AOESlicer>());
    }

    // Two areas close together are too few for a hull and update without error; four in a plane get a hull with a
    // layer above them, each corner coloured by its value and the added layer left clear.
    [Fact]
    public void AreasOfEffectInAPairOrInAPlaneKeepTheirColours()
    {
        Assets(10);
        AOEEngine engine = modes.AOERenderer;
        // The first two points, 1 unit apart at x 100, are the pair; the other four are the
        // corners of a 2 by 2 square in the z = 0 plane.
        Vector3[] at = { new Vector3(100, 0, 0), new Vector3(101, 0, 0), new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 2, 0), new Vector3(2, 2, 0) };
        for (int i = 0; i < at.Length; i++)
        {
            AreaOfEffect a = new GameObject("Probe").AddComponent<AreaOfEffect>();
            a.transform.position = at[i];
            a.Size = i < 2 ? 2f : 3f;
            a.Value = 0.1f * (i + 1);
        }
        engine.ApplySizeOffsets = false;
        engine.enabled = true;
        Mesh hull = Object.FindObjectsOfType<AOESlicer>().Single().GetComponent<MeshFilter>().sharedMesh;
        // The flat four get a second layer, making 8 vertices: those at z = 0 carry their probe's
        // value in red, and the added ones are transparent white.
        Assert.Equal(8, hull.vertexCount);
        Assert.Equal(8, hull.colors.Length);
        for (int v = 0; v < 8; v++)
            Assert.Equal(hull.vertices[v].z == 0 ? new Color(0.1f * (System.Array.IndexOf(at, hull.vertices[v]) + 1), 0, 0) : new Color(1, 1, 1, 0), hull.colors[v]);
        // Runs the engine for one second of game time and checks the log for exceptions, which the
        // two-point pair must not raise.
        float end = Time.time + 1f;
        Assert.DoesNotContain("Exception", Scene.Log(() => Scene.Until(() => Time.time > end)));
    }

}

/// <summary>
/// Checks ShaderHistory, which keeps material, colour and visibility assignments per object, each
/// tagged with an owner component and a priority, and the fader built on it.
/// </summary>
public class ShadingTests
{
    [Fact]
    public void TheHighestPriorityAssignmentShowsAndRemovalRestores()
    {
        GameObject core = Scene.Offline().gameObject;
        Scene.Frames(1);
        GameObject tank = GameObject.CreatePrimitive(PrimitiveType.Cube);
        tank.AddComponent<Identity>();
        Renderer r = tank.GetComponent<Renderer>();
        // The scene's components serve only as owner keys for the assignments; the number passed
        // with each is its priority, and the highest wins.
        MonoBehaviour low = core.GetComponent<FaderSystem>(), high = core.GetComponent<DisplayModeBase>();
        Material glow = new Material(Shader.Find("Glow")) { name = "Glow" };
        ShaderHistory.AssignMaterial(tank, glow, high, true, 50);
        ShaderHistory.AssignColour(tank, Color.red, low, 10);
        // The glow material at priority 50 outranks the red colour at 10.
        Assert.StartsWith("Glow", r.sharedMaterial.name);
        glow.color = Color.white;
        MonoBehaviour top = core.GetComponent<ControlSystem>();
        // Blue at 80 outranks the glow; once it is removed, the hide at 60 beats the glow, the
        // show at 70 beats the hide, and removing them in turn goes back to hidden and then to the
        // default material.
        ShaderHistory.AssignColour(tank, Color.blue, top, 80);
        Assert.Equal(Color.blue, r.materials[0].GetColor("_Color"));
        ShaderHistory.Remove(tank, top);
        ShaderHistory.Hide(tank, low, true, 60);
        Assert.False(r.enabled);
        ShaderHistory.Show(tank, high, true, 70);
        Assert.True(r.enabled);
        ShaderHistory.Remove(tank, high);
        Assert.False(r.enabled);
        ShaderHistory.Remove(tank, low);
        Assert.True(r.enabled);
        Assert.Equal("Default-Material", r.sharedMaterial.name);
    }

    // The highest of the other hides outranks a show; unassigning reaches the children; the base comes back as the
    // shared material with its own tint, whichever colour property it has.
    [Fact]
    public void HidesChildrenAndTheSharedBaseFollowTheirRules()
    {
        GameObject core = Scene.Offline().gameObject;
        Scene.Frames(1);
        MonoBehaviour a = core.GetComponent<FaderSystem>(), b = core.GetComponent<DisplayModeBase>(), c = core.GetComponent<ControlSystem>();
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.AddComponent<Identity>();
        Renderer r = pump.GetComponent<Renderer>();
        // The show at 3 is outranked by the hide at 5, even though the other hide, at 1, is lower.
        ShaderHistory.Hide(pump, a, true, 5);
        ShaderHistory.Hide(pump, b, true, 1);
        ShaderHistory.Show(pump, c, true, 3);
        Assert.False(r.enabled);

        GameObject motor = GameObject.CreatePrimitive(PrimitiveType.Cube);
        motor.transform.SetParent(pump.transform);
        // The child's shared material is kept so the test can check that unassigning restores that
        // same object, with its original colour even after the colour was changed while glow was
        // assigned.
        Material shared = motor.GetComponent<Renderer>().sharedMaterial;
        Color own = shared.color;
        Material glow = new Material(Shader.Find("Glow")) { name = "Glow" };
        ShaderHistory.AssignMaterial(pump, glow, a, true, 50);
        Assert.StartsWith("Glow", motor.GetComponent<Renderer>().sharedMaterial.name);
        shared.color = Color.green;
        ShaderHistory.UnassignShader(pump, a);
        Assert.Same(shared, motor.GetComponent<Renderer>().sharedMaterial);
        Assert.Equal(own, shared.color);

        GameObject flare = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // This material keeps its tint in _TintColor rather than _Color, and the restore brings
        // that tint back too.
        Material tinted = new Material(Shader.Find("Particles/Additive"));
        tinted.SetColor("_TintColor", Color.red);
        flare.GetComponent<Renderer>().sharedMaterial = tinted;
        ShaderHistory.AssignMaterial(flare, glow, a, true, 50, false);
        ShaderHistory.Remove(flare, a, false);
        Assert.Equal(Color.red, flare.GetComponent<Renderer>().sharedMaterial.GetColor("_TintColor"));
    }

    [Fact]
    public void TheFaderFadesAllButTheExceptionsAndCancelBringsThemBack()
    {
        FaderSystem fader = Scene.Offline().GetComponent<FaderSystem>();
        Time.timeScale = 5f;
        Scene.Frames(1);
        GameObject kept = GameObject.CreatePrimitive(PrimitiveType.Cube);
        GameObject faded = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        kept.AddComponent<Identity>();
        faded.AddComponent<Identity>();
        // AllBut fades every Identity object except the exceptions, ending with the faded renderer
        // disabled; Cancel re-enables it at once and fades it back to full alpha while Cancelling
        // is true.
        fader.AddException(kept);
        fader.AllBut();
        Assert.True(Scene.Until(() => !faded.GetComponent<Renderer>().enabled));
        Assert.True(kept.GetComponent<Renderer>().enabled);
        fader.Cancel();
        Assert.True(faded.GetComponent<Renderer>().enabled);
        Assert.True(Scene.Until(() => !fader.Cancelling));
        Assert.Equal(1f, faded.GetComponent<Renderer>().materials[0].GetColor("_Color").a);
    }
}
