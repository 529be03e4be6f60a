/*
 * Checks the property registry and SharedVariable in an offline scene: lookups by each name form,
 * which readers hear of a change, how text and number stay in step, late bindings, dependent
 * copies and renaming. Tests wait a frame after creating variables before looking them up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PropertyTests
{
    /// <summary>
    /// Records each PropertyUpdated call, writing "bound" while Prop is still null, so tests can
    /// compare exact update sequences.
    /// </summary>
    class Reader : MonoBehaviour, ISharedPropertyUser
    {
        public List<string> Seen = new List<string>();
        public SharedProperty Prop;
        public void PropertyUpdated() { Seen.Add(Prop == null ? "bound" : Prop.Value); }
    }

    static InteractionSystem Registry()
    {
        return Scene.Offline().GetComponent<InteractionSystem>();
    }

    static SharedVariable Var(GameObject g, string name, string value = "0")
    {
        SharedVariable v = g.AddComponent<SharedVariable>();
        v.Name = name;
        v.Value = value;
        return v;
    }

    [Fact]
    public void PropertiesAreFoundByEveryNameForm()
    {
        InteractionSystem reg = Registry();
        GameObject plant = new GameObject("Plant");
        GameObject pump = Scene.Child(plant, "Pump");
        SharedVariable temp = Var(pump, "Temperature", "18");
        SharedVariable speed = Var(Scene.Child(pump, "Motor"), "Speed", "1450");
        Scene.Frames(1);

        // Object.property works without a base. After SetBaseObject(plant), "/Pump.Speed" also
        // finds Speed, which lives on Pump's Motor child.
        Assert.Same(temp, InteractionSystem.GetProp("Pump.Temperature"));
        Assert.Equal("18", InteractionSystem.GetValue("Pump.Temperature"));
        InteractionSystem.SetBaseObject(plant);
        Assert.Same(temp, InteractionSystem.GetProp("/Pump.Temperature"));
        Assert.Same(speed, InteractionSystem.GetProp("/Pump.Speed"));
        Assert.Same(temp, reg.GetProperty("@/Pump.Temperature"));
        // Relative paths resolve from the object given: "../Pump/Temperature" works from a child
        // of plant, and a bare "Temperature" from Motor finds the variable on its parent Pump.
        Assert.Same(temp, reg.GetProperty("../Pump/Temperature", Scene.Child(plant, "Panel")));
        Assert.Same(temp, reg.GetProperty("Temperature", speed.gameObject));
        Assert.Same(speed, reg.GetProperty("../Pump/Speed", Scene.Child(plant, "Gauge")));
        Assert.Null(InteractionSystem.GetProp("Pump.Pressure"));
    }

    [Fact]
    public void ASetValueReachesActiveReadersOnly()
    {
        Registry();
        GameObject pump = new GameObject("Pump");
        SharedVariable temp = Var(pump, "Temperature");
        Scene.Frames(1);
        Reader active = new GameObject("Gauge").AddComponent<Reader>();
        Reader hidden = new GameObject("Hidden").AddComponent<Reader>();
        Reader always = new GameObject("Log").AddComponent<Reader>();
        hidden.gameObject.SetActive(false);
        always.gameObject.SetActive(false);
        // Depend on an inactive object brings no updates, while DependAlways delivers them anyway.
        active.Prop = InteractionSystem.Depend(active.gameObject, active, "Pump.Temperature");
        hidden.Prop = InteractionSystem.Depend(hidden.gameObject, hidden, "Pump.Temperature");
        always.Prop = InteractionSystem.DependAlways(always.gameObject, always, "Pump.Temperature");

        // Six writes give four updates: 21, 22.5, 23.5 and 24. The repeated "24" and the "^"
        // produce none.
        InteractionSystem.SetValue("Pump.Temperature", "21");
        temp.SetNumeric(22.5f, true);
        temp.SetValue(23.5f);
        temp.SetValue(24);
        temp.Set("24");
        temp.Set("^");

        Assert.Equal(new[] { "21", "22.5", "23.5", "24" }, active.Seen);
        Assert.Empty(hidden.Seen);
        Assert.Equal(active.Seen, always.Seen);
    }

    // The number follows the text however either was last set.
    [Fact]
    public void TheNumberFollowsTheTextHoweverItWasSet()
    {
        Registry();
        SharedVariable v = Var(new GameObject("Pump"), "Temperature", "10");
        Scene.Frames(1);
        Assert.Equal(10f, v.AsFloat);
        v.Set("20");
        Assert.Equal(20f, v.GetNumeric());
        // Every setter keeps text and number in step. SetNumeric(10) after Set("30") gives "10"
        // and 10, and SetFromCache("40") gives 40.
        v.SetValue(10f);
        Assert.Equal("10", v.Value);
        v.Set("30");
        v.SetNumeric(10f, true);
        Assert.Equal("10", v.Value);
        Assert.Equal(10f, v.AsFloat);
        v.SetFromCache("40");
        Assert.Equal(40f, v.AsFloat);
    }

    [Fact]
    public void ALateBindingResolvesWhenItsPropertyAppears()
    {
        InteractionSystem reg = Registry();
        Reader r = new GameObject("Gauge").AddComponent<Reader>();
        // Prop stays null until the property exists. Once UpdateListUnder registers Pump's
        // variable, the reader is called and records "bound", because its own Prop is still null.
        LatePropertyBinding b = InteractionSystem.DependLate(r.gameObject, r, "Pump.Temperature");
        Assert.Null(b.Prop);
        Scene.Frames(1);
        GameObject pump = new GameObject("Pump");
        SharedVariable temp = Var(pump, "Temperature", "5");
        reg.UpdateListUnder(pump);
        Assert.True(Scene.Until(() => r.Seen.Count > 0));
        r.Prop = temp;
        temp.Set("6");
        Assert.Equal("6", r.Seen[r.Seen.Count - 1]);
    }

    [Fact]
    public void ADependentVariableMirrorsItsParentAndARenamerRenames()
    {
        Registry();
        GameObject pump = new GameObject("Pump");
        SharedVariable temp = Var(pump, "Temperature", "18");
        temp.Format = "{0} C";
        Scene.Frames(1);
        GameObject panel = new GameObject("Panel");
        DependentVariable copy = panel.AddComponent<DependentVariable>();
        copy.Name = "Shown";
        copy.Parent = "Pump.Temperature";
        SVRenamer rename = pump.AddComponent<SVRenamer>();
        rename.Property = temp;
        rename.NewName = "Temp";
        Scene.Frames(1);
        // The copy's Value is the parent's text, yet its AsString reads "20 C" for 19.6. Trace on
        // a plain variable returns the name unchanged.
        temp.Set("19.6");
        Assert.Equal("19.6", copy.Value);
        Assert.Equal("20 C", copy.AsString());
        Assert.Equal("Pump.Temperature", DependentVariable.Trace("Pump.Temperature"));
        // Within six frames the renamer has renamed the variable to "Temp" and destroyed itself.
        Scene.Frames(6);
        Assert.Equal("Temp", temp.Name);
        Assert.False(rename);
    }
}
