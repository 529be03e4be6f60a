/*
 * Tests the interaction components that read and change SharedVariables in an offline scene. Pump
 * sets the scene up and creates the variable on an object named Pump, which components address as
 * "Pump." plus the variable name. An Interactor built on a GameObject lists the names of the
 * interactions that are ready and runs one by name, and the tests check both the variable values
 * and those lists. Clip adds named animation clips so that components with animations can be timed
 * with Scene.Until.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class InteractionTests
{
    /// <summary>
    /// Puts the scene offline and runs one frame before creating the variable, so each test starts
    /// from an offline scene.
    /// </summary>
    static SharedVariable Pump(string var, string value)
    {
        Scene.Offline();
        Scene.Frames(1);
        return Scene.Var("Pump", var, value);
    }

    static Animation Clip(GameObject g, string name, float length = 0.2f)
    {
        Animation a = g.GetComponent<Animation>() ?? g.AddComponent<Animation>();
        // The clip is stored under its own name, so a["name"] finds its state; the 0.2 s default
        // keeps waits for playback short.
        a.AddClip(new AnimationClip { name = name, length = length }, name);
        return a;
    }

    [Fact]
    public void ASwitchTogglesItsVariableAndPlaysItsClip()
    {
        SharedVariable run = Pump("Run", "0");
        Switch sw = run.gameObject.AddComponent<Switch>();
        sw.VariableName = "Pump.Run";
        Scene.Frames(1);
        // At value "0" the switch offers only "Turn On"; a new Interactor is built afterwards to
        // read the updated list.
        Interactor i = new Interactor(run.gameObject);
        Assert.Equal(new[] { "Turn On" }, i.Interactions);
        i.Interact("Turn On");
        Assert.Equal("1", run.Value);
        Assert.Equal(new[] { "Turn Off" }, new Interactor(run.gameObject).Interactions);

        // From here on the switch has a clip, so the value change waits for the animation instead
        // of happening at once.
        sw.Anim = Clip(run.gameObject, "Lever").GetComponent<Animation>()["Lever"].clip;
        new Interactor(run.gameObject).Interact("Turn Off");
        // The Lever state is playing right after the interaction, while the value is still "1".
        Assert.True(sw.GetComponent<Animation>()["Lever"].enabled);
        Assert.True(Scene.Until(() => run.Value == "0", 3f));
    }

    [Fact]
    public void AppearShowsAndParentsItsTargetThenHidesIt()
    {
        SharedVariable shown = Pump("Cover", "0");
        GameObject cover = new GameObject("CoverModel");
        // The cover starts hidden, so its activation can only come from Appear.
        cover.SetActive(false);
        Appear a = shown.gameObject.AddComponent<Appear>();
        a.VariableName = "Pump.Cover";
        a.Target = cover;
        a.Anim = Clip(cover, "Open").GetComponent<Animation>()["Open"].clip;
        Scene.Frames(1);
        // Turn On shows the cover and moves it under the variable's object at once; the value
        // becomes "1" only after the Open clip.
        new Interactor(shown.gameObject).Interact("Turn On");
        Assert.True(cover.activeSelf);
        Assert.Same(shown.transform, cover.transform.parent);
        Assert.True(Scene.Until(() => shown.Value == "1", 3f));
        new Interactor(shown.gameObject).Interact("Turn Off");
        // Turn Off sets "0" after its clip, and by then the cover is hidden again.
        Assert.True(Scene.Until(() => shown.Value == "0", 3f));
        Assert.False(cover.activeSelf);
    }

    [Fact]
    public void AnimateAndSetAndScreenFadeSetTheirVariable()
    {
        SharedVariable mode = Pump("Mode", "manual");
        // AnimateAndSet with no clip writes "auto" at once.
        AnimateAndSet set = mode.gameObject.AddComponent<AnimateAndSet>();
        set.Name = "Auto";
        set.VariableName = "Pump.Mode";
        set.VariableValue = "auto";
        ScreenFade fade = mode.gameObject.AddComponent<ScreenFade>();
        fade.Name = "Service";
        fade.VariableName = "Pump.Mode";
        fade.VariableValue = "service";
        Scene.Frames(1);
        new Interactor(mode.gameObject).Interact("Auto");
        Assert.Equal("auto", mode.Value);

        // Speeds the fade up fivefold; one frame later the value is still "auto", which shows
        // ScreenFade writes only when its fade ends.
        Time.timeScale = 5f;
        new Interactor(mode.gameObject).Interact("Service");
        Scene.Frames(1);
        Assert.Equal("auto", mode.Value);
        Assert.True(Scene.Until(() => mode.Value == "service", 3f));
    }

    [Fact]
    public void DocumentationOffersItsDocumentsAndOpensTheChosenOne()
    {
        SharedVariable v = Pump("Run", "0");
        Documentation doc = v.gameObject.AddComponent<Documentation>();
        doc.Name = "Manuals";
        doc.Documents = new[] { new DocumentationDoc { Name = "Datasheet", URL = "http://127.0.0.1/ds.pdf" }, new DocumentationDoc { Name = "Wiring", URL = "http://127.0.0.1/w.pdf" } };
        Scene.Frames(1);
        Interactor i = new Interactor(v.gameObject);
        // Calling Interact on the Documentation fills the Interactor's Subs with the document
        // names, in array order.
        doc.Interact(i);
        Assert.Equal(new[] { "Datasheet", "Wiring" }, i.Subs.ConvertAll(s => s.Name));

        // Choosing sub item 1 and then interacting opens the second document's URL, after which
        // the choice resets to -1.
        i.ActiveSubItem = 1;
        Assert.Equal("http://127.0.0.1/w.pdf", Scene.OpenedURL(() => i.Interact("Manuals")));
        Assert.Equal(-1, i.ActiveSubItem);
    }

    [Fact]
    public void ToggleEffectsFlipsItsBehavioursAndName()
    {
        SharedVariable v = Pump("Run", "0");
        ToggleEffects t = v.gameObject.AddComponent<ToggleEffects>();
        t.Name = "Turn On";
        MouseLock effect = v.gameObject.AddComponent<MouseLock>();
        // Starts disabled, so the toggle shows up as enabling it.
        effect.enabled = false;
        t.Behaviours = new MonoBehaviour[] { effect };
        EditInteraction edit = v.gameObject.AddComponent<EditInteraction>();
        edit.Name = "Edit";
        Scene.Frames(1);
        new Interactor(v.gameObject).Interact("Turn On");
        // One interaction flips State, enables each listed behaviour and renames the toggle from
        // "Turn On" to "Turn Off".
        Assert.True(t.State);
        Assert.True(effect.enabled);
        Assert.Equal("Turn Off", t.Name);
        Assert.Contains("Edit", new Interactor(v.gameObject).Interactions);
    }

    [Fact]
    public void ARunningInteractionHidesTheOthersAndRedirectsAreFollowed()
    {
        SharedVariable v = Pump("Run", "0");
        RunScriptInteraction tour = v.gameObject.AddComponent<RunScriptInteraction>();
        tour.Name = "Tour";
        // A GUID makes the script file unique, so runs in parallel or left over from earlier runs
        // cannot clash.
        tour.ScriptName = Path.Combine(Path.GetTempPath(), "ardi-tour-" + System.Guid.NewGuid().ToString("N") + ".xml");
        // The script pauses 0.2 s and then sets Pump.Run to 1, so the tour stays running long
        // enough to be observed.
        File.WriteAllText(tour.ScriptName, "<script><option name=\"manualfade\"/><pause time=\"0.2\"/><setproperty target=\"Pump.Run\" amount=\"1\"/></script>");
        Switch sw = v.gameObject.AddComponent<Switch>();
        sw.VariableName = "Pump.Run";
        GameObject part = new GameObject("Impeller");
        // The part's Identity redirects to the pump, so an Interactor on the part lists the pump's
        // interactions.
        part.AddComponent<Identity>().Redirect = v.gameObject;
        v.gameObject.AddComponent<Identity>();
        Scene.Frames(1);
        Interactor i = new Interactor(part);
        // The tour comes before the switch, "Turn On" because Run is "0".
        Assert.Equal(new[] { "Tour", "Turn On" }, i.Interactions);
        i.Interact("Tour");
        Assert.True(tour.isRunning());
        // While the tour runs, no interaction is offered: a new Interactor lists none, and
        // CheckForChanges empties an existing one.
        Assert.Empty(new Interactor(part).Interactions);
        i.CheckForChanges();
        Assert.Empty(i.Interactions);
        Assert.True(Scene.Until(() => !tour.isRunning()));
        Assert.Equal("1", v.Value);
        // Once the tour ends with Run at "1", both lists come back with the same two names.
        Assert.Equal(new[] { "Tour", "Turn On" }, new Interactor(part).Interactions);
        i.CheckForChanges();
        Assert.Equal(new[] { "Tour", "Turn On" }, i.Interactions);
        File.Delete(tour.ScriptName);
    }

    [Fact]
    public void AConditionOnAMissingPropertyIsNotMet()
    {
        SharedVariable p = Pump("Power", "1");
        Switch sw = p.gameObject.AddComponent<Switch>();
        sw.VariableName = "Pump.Power";
        // The condition names a variable that does not exist, and the switch then reports not
        // ready.
        sw.Conditions = new[] { new InteractionLink { Variable = "Tank.Missing", Value = "1" } };
        Scene.Frames(1);
        Assert.False(sw.isReady());
    }

    [Theory]
    [InlineData(Interaction.ConditionType.all, "1", "1", true)]
    [InlineData(Interaction.ConditionType.all, "1", "0", false)]
    [InlineData(Interaction.ConditionType.any, "0", "1", true)]
    [InlineData(Interaction.ConditionType.any, "0", "0", false)]
    [InlineData(Interaction.ConditionType.none, "0", "0", true)]
    [InlineData(Interaction.ConditionType.none, "0", "1", false)]
    public void ConditionsDecideReadiness(Interaction.ConditionType action, string power, string water, bool ready)
    {
        SharedVariable p = Pump("Power", power);
        // A second variable on an object named Tank, so the condition Tank.Water resolves.
        Scene.Var("Tank", "Water", water);
        EditInteraction edit = p.gameObject.AddComponent<EditInteraction>();
        Switch sw = p.gameObject.AddComponent<Switch>();
        sw.VariableName = "Pump.Power";
        sw.Action = action;
        sw.Conditions = new[] { new InteractionLink { Variable = "Pump.Power", Value = "1" }, new InteractionLink { Variable = "Tank.Water", Value = "1" } };
        Scene.Frames(1);
        Assert.Equal(ready, sw.isReady());
    }
}
