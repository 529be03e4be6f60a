/*
 * Tests filtering, search, identities, tags and bindings against a small built plant. Plant sets
 * up the filter system, four tagged assets linked by Pipe relationships, and a minimal filter
 * panel. Filters hide assets by disabling their renderers, which Shown reads. The work runs over
 * later frames, so the tests wait with Scene.Until. Rows reads the panel's non-empty texts, and
 * each active filter is also pushed onto the Escapable stack.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FilterTests
{
    /// <summary>
    /// Set afresh by each call to Plant, and shared by the helpers and tests that follow.
    /// </summary>
    static FilterSystem filters;
    static GameObject pump, valve, tank, pipe;

    static GameObject Asset(string name, int id, params string[] tags)
    {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        Identity i = g.AddComponent<Identity>();
        i.Name = name;
        i.ARDIID = id;
        i.Description = name + " on line 1";
        g.AddComponent<Tagged>().Tags = tags;
        return g;
    }

    /// <summary>
    /// Adds one directed link. Plant adds each link in both directions, with Forwards true on the
    /// upstream side, and can name a GameObject the link runs through.
    /// </summary>
    static void Relate(GameObject from, GameObject to, string rel, bool forwards, GameObject via = null)
    {
        RelatedTo r = from.AddComponent<RelatedTo>();
        r.Relationship = rel;
        r.Forwards = forwards;
        r.Target = to;
        r.LinkVia = via;
    }

    // A plant of four assets (pump feeds valve feeds tank through a pipe) and the filter panel as its prefab holds it.
    static void Plant()
    {
        filters = Scene.Offline().GetComponent<FilterSystem>();
        // Runs game time five times faster, so the frames waited on by Scene.Until cover more of
        // it.
        Time.timeScale = 5f;
        pump = Asset("Pump", 101, "Rotating", "Water");
        valve = Asset("Valve", 102, "Water");
        tank = Asset("Tank", 103, "Water", "Storage");
        pipe = Asset("Pipe", 104);
        Relate(pump, valve, "Pipe", true);
        Relate(valve, pump, "Pipe", false);
        // Valve to tank runs through pipe, which therefore takes part in the relationship filter
        // although it has no tags.
        Relate(valve, tank, "Pipe", true, pipe);
        Relate(tank, valve, "Pipe", false, pipe);
        GameObject panel = new GameObject("FilterPanel", typeof(RectTransform));
        panel.AddComponent<Animator>();
        FilterUI ui = panel.AddComponent<FilterUI>();
        GameObject content = Scene.Child(Scene.Child(panel, "ScrollRect", typeof(ScrollRect)), "Content");
        // The row template holds two Text children, and the texts of its copies are what Rows
        // collects.
        ui.ToDuplicate = Scene.Child(content, "Row");
        Scene.Child(ui.ToDuplicate, "FullName").AddComponent<Text>();
        Scene.Child(ui.ToDuplicate, "Asset").AddComponent<Text>();
        // The same ToggleSet is given to both the panel and the filter system. Its empty Toggles
        // array gives it no buttons.
        ui.Toggler = filters.Toggler = new GameObject("Tabs").AddComponent<ToggleSet>();
        ui.Toggler.Toggles = new ToggleSet.ToggleButton[0];
        filters.FilterUIControl = panel;
        Scene.Frames(1);
    }

    static bool Shown(GameObject g) { return g.GetComponent<Renderer>().enabled; }
    static string[] Rows() { return filters.FilterUIControl.GetComponentsInChildren<Text>().Select(t => t.text).Where(t => t != "").ToArray(); }

    [Fact]
    public void ATagFilterKeepsTheTaggedAssetsAndEscapeLiftsIt()
    {
        Plant();
        filters.AddTagFilter("Water");
        // Pipe has no tags, so it is the asset the Water filter hides.
        Assert.True(Scene.Until(() => !Shown(pipe)));
        Assert.True(Shown(pump) && Shown(valve) && Shown(tank));
        Assert.Equal(new[] { "Tag: Water" }, Rows());
        // A second tag filter narrows the first: pump lacks Storage and is hidden, while tank has
        // both tags.
        filters.AddTagFilter("Storage");
        Assert.True(Scene.Until(() => !Shown(pump)));
        Assert.True(Shown(tank));

        // Escape removes only the newest filter, Storage. Removing Water empties the list, and
        // with no filters the panel is deactivated.
        Escapable.Escape();
        Assert.Single(filters.Filters);
        filters.RemoveFilter(FilterSystem.FilterDef.FilterStyle.tag, "Water");
        Assert.Empty(filters.Filters);
        Assert.False(filters.FilterUIControl.activeSelf);
        Assert.True(Scene.Until(() => Shown(pipe) && Shown(pump)));
    }

    [Fact]
    public void ARelationshipFilterFollowsTheLinksInItsDirection()
    {
        Plant();
        GameObject other = Asset("Other", 105);
        // The direction is passed as the text "down" and stored as the enum value. The unlinked
        // asset Other is hidden, while all four linked assets, pipe included, stay shown.
        filters.AddRelationshipFilter(102, "Pipe", "down");
        Assert.Equal(FilterSystem.FilterDef.FilterRelDir.down, filters.Filters[0]._dir);
        Assert.True(Scene.Until(() => !Shown(other)));
        Assert.True(Shown(pump) && Shown(valve) && Shown(tank) && Shown(pipe));
        Assert.Equal(new[] { "Downstream Pipe", "To Valve" }, Rows());
        // The escape entry's key is R plus the key that RemoveFilter takes, here 102_Pipe_down.
        // Removal also takes the entry off the escape stack.
        Assert.True(Escapable.Contains(filters, "R102_Pipe_down"));
        filters.RemoveFilter(FilterSystem.FilterDef.FilterStyle.relationship, "102_Pipe_down");
        Assert.False(Escapable.Contains(filters));
    }

    [Fact]
    public void ALocalFilterKeepsTheAssetsWithinItsReach()
    {
        Plant();
        // A reach of one link from pump keeps valve and hides tank, which is two links away.
        filters.AddLocalRelationshipFilter(pump, "Pipe", 1);
        Assert.True(Scene.Until(() => !Shown(tank)));
        Assert.True(Shown(pump) && Shown(valve));
        Assert.Equal(new[] { "Items Near Pump" }, Rows());
        // The local filter's key is LR followed by the asset name and the relationship.
        filters.RemoveFilter(FilterSystem.FilterDef.FilterStyle.localrelationship, "LRPumpPipe");
        Assert.False(Escapable.Contains(filters));
        Assert.True(Scene.Until(() => Shown(tank)));
        // Escape lifts the whole filter, its exceptions with it.
        filters.AddLocalRelationshipFilter(pump, "Pipe", 1);
        Assert.True(Scene.Until(() => !Shown(tank)));
        Escapable.Escape();
        Assert.Empty(filters.Filters);
        Assert.True(Scene.Until(() => Shown(tank)));
    }

    [Fact]
    public void SearchFindsByNameDescriptionAndIdAndStopsOnAnExactName()
    {
        Plant();
        Asset("Pump House", 110);
        SearchIndex.Refresh();
        // Name matching ignores case and returns Pump and Pump House. With these two flags, the
        // upper-case query yields only the exact name Pump.
        Assert.Equal(new[] { "Pump", "Pump House" }, SearchIndex.Search("pump").Select(r => r.Name));
        Assert.Equal(new[] { "Pump" }, SearchIndex.Search("PUMP", false, true).Select(r => r.Name));
        Assert.Equal(5, SearchIndex.Search("line 1").Length);
        Assert.Equal("Tank", SearchIndex.Search("103").Single().Name);
        Assert.Same(valve, Object.FindObjectOfType<SearchIndex>().SearchForID(102).Single().GO);
        // A non-searchable identity drops out only after the index is rebuilt with Refresh.
        tank.GetComponent<Identity>().Searchable = false;
        SearchIndex.Refresh();
        Assert.Empty(SearchIndex.SearchWithTags("tank"));
    }

    [Fact]
    public void SearchButtonsBringTheAssetIntoViewOrFilterByTag()
    {
        Plant();
        SearchIndex.Refresh();
        SearchUI ui = new GameObject("Search").AddComponent<SearchUI>();
        tank.transform.position = new Vector3(10, 0, 0);
        UISearchButton hit = new GameObject("Hit").AddComponent<UISearchButton>();
        hit.Parent = ui;
        hit.ID = "103";
        hit.Activate();
        Transform look = Object.FindObjectOfType<MouseMovement>().transform;
        // Activating an ID button turns the MouseMovement camera toward tank at (10, 0, 0) until
        // it faces along +x within one degree.
        Assert.True(Scene.Until(() => Vector3.Angle(look.forward, Vector3.right) < 1f));
        // With the tag style, activating the same button adds a tag filter instead, keyed by the
        // tag.
        hit.Style = UISearchButton.HitType.tag;
        hit.ID = "Storage";
        hit.Activate();
        Assert.Equal("Storage", filters.Filters.Single().Key);
    }

    [Fact]
    public void IdentitiesKnowTheirPartsAndRedirects()
    {
        Plant();
        GameObject impeller = Scene.Child(pump, "Impeller");
        GameObject motor = Scene.Child(pump, "Motor");
        motor.AddComponent<Identity>().Redirect = valve;
        // Returns the ancestor holding the Identity first and then the given part. An object with
        // no Identity above it gives null.
        Assert.Equal(new[] { pump, impeller }, Identity.GetObjectsUnder(impeller));
        // Both the static Get and Follow pass through motor's Redirect and reach valve's Identity.
        Assert.Same(valve.GetComponent<Identity>(), Identity.Get(motor));
        Assert.Same(valve.GetComponent<Identity>(), motor.GetComponent<Identity>().Follow());
        Assert.Null(Identity.GetObjectsUnder(new GameObject("Loose")));
    }

    [Fact]
    public void TagComparisonsCountSharedTags()
    {
        Plant();
        Tagged t = tank.GetComponent<Tagged>(), v = valve.GetComponent<Tagged>(), p = pump.GetComponent<Tagged>();
        Assert.True(t.IsTagged("Storage"));
        Assert.False(v.IsTagged("Storage"));
        // Tank (Water, Storage) and pump (Rotating, Water) share only Water, giving 1.
        Assert.Equal(1, t.GetComparedStrength(p));
        // Valve's tags are a subset of tank's, yet neither counts as identical to the other. Only
        // the same tag set compares as identical.
        Assert.False(t.IsIdentical(v));
        Assert.False(v.IsIdentical(t));
        Assert.True(v.IsIdentical(v));
    }

    [Fact]
    public void BindingsConvertAndReachDottedMembers()
    {
        Plant();
        SharedVariable v = pump.AddComponent<SharedVariable>();
        BindingDetail b = new BindingDetail { Parent = v, Target = v, Property = "Maximum" };
        b.SetValue("12.5");
        Assert.Equal(12.5f, v.Maximum);
        // Text that cannot be parsed sets the float to 0, and "no" reads as false.
        b.SetValue("oops");
        Assert.Equal(0f, v.Maximum);
        new BindingDetail { Parent = v, Target = v, Property = "Visible" }.SetValue("no");
        Assert.False(v.Visible);
        new BindingDetail { Parent = v, Target = v, Property = "Visible" }.SetValue("True");
        Assert.True(v.Visible);
        new BindingDetail { Parent = v, Target = v, Property = "Missing" }.SetValue("1");
        // Binding a property the SharedVariable does not have disables that component.
        Assert.False(v.enabled);

        // Follows the dotted path from the GameObject to its transform and then to name, both for
        // reading and for writing. A path that resolves to nothing gives null.
        BindingReflectionOptions o = BindingReflectionOptions.Get(pump, "transform.name");
        Assert.Equal("Pump", o.GetValue());
        o.SetValue("Pump A");
        Assert.Equal("Pump A", pump.name);
        Assert.Null(BindingReflectionOptions.Get(pump, "nothing"));
    }
}
