/*
 * Checks response components against what they produce: text, colours, animator flags, animation
 * states, panel visibility, written properties and sounds. Most are bound by name to the offline
 * variable Pump.State. Start sets up the offline scene, waits a frame and creates the variable
 * with a starting value, and each test waits one more frame before changing values. Results are
 * checked straight after Set, except where time has to pass.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Each response turns a property change into what it shows.
public class ResponseTests
{
    static SharedVariable Start(string value)
    {
        Scene.Offline();
        Scene.Frames(1);
        return Scene.Var("Pump", "State", value);
    }

    static T On<T>(string name) where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    [Fact]
    public void TextResponsesWriteTheValue()
    {
        // The starting "^" shows as "NO DATA" in both text responses.
        SharedVariable v = Start("^");
        v.Format = "{0:0.0} kPa";
        TextUIUpdateResponse text = On<TextUIUpdateResponse>("Label");
        text.ToUpdate = text.gameObject.AddComponent<Text>();
        text.VarName = "Pump.State";
        text.Prefix = "P: ";
        TextUIBoolResponse onOff = On<TextUIBoolResponse>("Switch");
        onOff.ToUpdate = onOff.gameObject.AddComponent<Text>();
        onOff.VarName = "Pump.State";
        Scene.Frames(1);
        Assert.Equal("NO DATA", text.ToUpdate.text);
        Assert.Equal("NO DATA", onOff.ToUpdate.text);

        // "3.14159" with "{0:0.0} kPa" and the prefix "P: " gives "P: 3.1 kPa" in black. The
        // boolean text reads "On" for it and "Off" for "0".
        v.Set("3.14159");
        Assert.Equal("P: 3.1 kPa", text.ToUpdate.text);
        Assert.Equal(Color.black, text.ToUpdate.color);
        Assert.Equal("On", onOff.ToUpdate.text);
        v.Set("0");
        Assert.Equal("Off", onOff.ToUpdate.text);
    }

    [Fact]
    public void AColourResponsePicksItsStateColour()
    {
        SharedVariable v = Start("0");
        SpriteUIColourResponse c = On<SpriteUIColourResponse>("Lamp");
        c.ToUpdate = c.gameObject.AddComponent<Image>();
        c.VarName = "Pump.State";
        c.States.Add(new SpriteUIColourResponse.State("2", Color.red));
        // Only a state for "2" is added, so the starting "0" shows green and "2" turns the image
        // red.
        Scene.Frames(1);
        Assert.Equal(Color.green, c.ToUpdate.color);
        v.Set("2");
        Assert.Equal(Color.red, c.ToUpdate.color);
    }

    [Fact]
    public void ABooleanResponseSetsTheAnimatorFlags()
    {
        SharedVariable v = Start("0");
        BooleanAnimationResponse b = On<BooleanAnimationResponse>("Valve");
        Animator a = b.gameObject.AddComponent<Animator>();
        b.PropertyName = "Pump.State";
        b.BooleanName = "Open";
        Scene.Frames(1);
        v.Set("1");
        Assert.True(a.GetBool("Open"));
        Assert.False(a.GetBool("Unknown"));
        v.Set("^");
        // PropertyUpdated is called directly after "^"; Unknown must then be set and Open cleared.
        b.PropertyUpdated();
        Assert.True(a.GetBool("Unknown"));
        Assert.False(a.GetBool("Open"));
    }

    [Fact]
    public void APriorityResponseBringsItsPanelIn()
    {
        SharedVariable v = Start("0");
        UIVerticalManager m = On<UIVerticalManager>("Panels");
        m.ExpandScroller = new GameObject("Scroller", typeof(RectTransform));
        m.ExpandBackground = new GameObject("Background", typeof(RectTransform));
        GameObject alarm = new GameObject("Alarm", typeof(RectTransform));
        alarm.transform.SetParent(m.transform);
        // The alarm is registered and the manager initialised before the priority response is
        // added.
        m.AddElement(alarm);
        m.Initialise();
        UIVerticalPriorityResponse p = alarm.AddComponent<UIVerticalPriorityResponse>();
        p.PropertyName = "Pump.State";
        p.Manager = m;
        Scene.Frames(1);
        // The alarm is hidden by hand, and value 1 brings it back.
        alarm.SetActive(false);
        v.Set("1");
        Assert.True(alarm.activeSelf);
        // Hidden while it had priority, it goes when the priority does.
        m.Hide(alarm);
        Assert.True(alarm.activeSelf);
        v.Set("0");
        Assert.False(alarm.activeSelf);
    }

    /// <summary>
    /// Adds an Animation holding an empty two-second clip under the given name.
    /// </summary>
    static Animation Clip(GameObject g, string name)
    {
        Animation a = g.AddComponent<Animation>();
        AnimationClip clip = new AnimationClip { name = name, length = 2f };
        a.AddClip(clip, name);
        return a;
    }

    [Fact]
    public void AnimationResponsesDriveTheirStates()
    {
        SharedVariable v = Start("0");
        // With a range of 0 to 200, the value 50 maps to 50 / 200 = 0.25 normalized time, both in
        // the Fill clip and in the Needle animator state.
        v.Minimum = 0;
        v.Maximum = 200;
        AnimateResponse door = On<AnimateResponse>("Door");
        door.VarName = "Pump.State";
        door.VarValue = "1";
        door.Anim = Clip(door.gameObject, "Open")["Open"].clip;
        AnalogAnimateResponse level = On<AnalogAnimateResponse>("Level");
        level.VarName = "Pump.State";
        level.Anim = Clip(level.gameObject, "Fill")["Fill"].clip;
        MechanimAnalogAnimateResponse gauge = On<MechanimAnalogAnimateResponse>("Gauge");
        gauge.VarName = "Pump.State";
        gauge.StateName = "Needle";
        gauge.ToOperate = gauge.gameObject.AddComponent<Animator>();
        Scene.Frames(1);

        // At the matching value "1" the Open state is enabled at WindDownSpeed; at the other
        // value, 50, it runs at minus WindUpSpeed.
        v.Set("1");
        AnimationState open = door.GetComponent<Animation>()["Open"];
        Assert.True(open.enabled);
        Assert.Equal(door.WindDownSpeed, open.speed);
        v.Set("50");
        Assert.Equal(-door.WindUpSpeed, open.speed);
        Assert.Equal(0.25f, level.GetComponent<Animation>()["Fill"].normalizedTime);
        Assert.Equal("Needle", gauge.ToOperate.state);
        Assert.Equal(0.25f, gauge.ToOperate.normalizedTime);
    }

    [Fact]
    public void AMultiInputResponseWritesTheStateOfTheLastMatch()
    {
        SharedVariable run = Start("0");
        SharedVariable shown = Scene.Var("Panel", "Status", "");
        MultiInputStateResponse m = On<MultiInputStateResponse>("Logic");
        m.WriteProperty = "Panel.Status";
        m.Properties = new[]
        {
            new MultiInputStateResponse.MultiInputProperty { Property = "Pump.State", TargetValue = "1", State = "Running" },
            new MultiInputStateResponse.MultiInputProperty { Property = "Motor.Fault", TargetValue = "1", State = "Tripped" },
        };
        Scene.Frames(1);
        // No entry matches at the start, so "Offline" is written.
        Assert.Equal("Offline", shown.Value);
        // The fault property comes after the response has started.
        SharedVariable fault = Scene.Var("Motor", "Fault", "0");
        Scene.Frames(1);
        // When several entries match, the later one wins: with run and fault both at "1", the
        // status is "Tripped".
        run.Set("1");
        Assert.Equal("Running", shown.Value);
        fault.Set("1");
        Assert.Equal("Tripped", shown.Value);
    }

    [Fact]
    public void AnAudioResponsePlaysTheStartupThenTheRunningSound()
    {
        SharedVariable v = Start("0");
        AudioActiveWhen a = On<AudioActiveWhen>("Fan");
        a.PropertyName = "Pump.State";
        a.OnValue = "1";
        // The startup clip lasts 0.1 s (4410 samples at 44100 Hz). The running sound then takes
        // over within the wait and loops.
        a.StartupSound = AudioClip.Create("start", 4410, 1, 44100, false);
        a.RunningSound = AudioClip.Create("run", 44100, 1, 44100, false);
        Scene.Frames(1);
        // Before the value is on, the audio source is disabled.
        Assert.False(a.SoundSource.enabled);

        v.Set("1");
        Assert.Same(a.StartupSound, a.SoundSource.clip);
        Assert.True(Scene.Until(() => a.SoundSource.clip == a.RunningSound, 2f));
        Assert.True(a.SoundSource.loop);
        Assert.True(a.SoundSource.isPlaying);

        // On (any value but 0) when it starts, it shuts down when the property goes off.
        AudioActiveWhen b = On<AudioActiveWhen>("Motor");
        b.PropertyName = "Pump.State";
        b.OnValue = "*";
        b.RunningSound = a.RunningSound;
        b.ShutdownSound = AudioClip.Create("stop", 4410, 1, 44100, false);
        Scene.Frames(1);
        // b starts while the value is already "1", so it begins on the running sound; setting "0"
        // switches it to the shutdown clip.
        Assert.Same(b.RunningSound, b.SoundSource.clip);
        v.Set("0");
        Assert.Same(b.ShutdownSound, b.SoundSource.clip);
    }

    // A curve whose first point is still to come leaves its property alone until then.
    [Fact]
    public void ACurveWaitsForItsFirstPoint()
    {
        SharedVariable v = Start("5");
        PropertyAnimationManager curves = DataCore.GetCore().AddComponent<PropertyAnimationManager>();
        Time.timeScale = 4f;
        // At four times speed the value stays 5 over the first two frames, before the curve's
        // first point, and later reaches 20, the value of its last point.
        curves.AddCurve(v, "1=10:2=20", 2f);
        Scene.Frames(2);
        Assert.Equal("5", v.Value);
        Assert.True(Scene.Until(() => v.Value == "20"));
    }
}
