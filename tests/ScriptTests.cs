/*
 * Runs scripted steps end to end. Each test builds the offline core scene, usually adds the small
 * plant, then starts a ScriptSystem2 on the shared core object from an XML string, a file or a
 * served URL. It steps frames with Scene.Until until the script component is gone. Next waits for
 * the script UI's Next button and clicks it, so each waitforclick in a script marks a point where
 * the test checks state before letting the script go on. The static core field links Offline, Run,
 * ToEnd and Next, so every test must set it before calling them.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Scripts run to their end through ScriptSystem2 on the start's DataCore.
public class ScriptTests
{
    /// <summary>
    /// Set by Offline or assigned directly by a test; Run and Next read it. It is static, so a test
    /// that did not set it would run against the previous test's core object.
    /// </summary>
    static GameObject core;

    // A small plant: Environment / Dynamic Object Base / Pump (asset 101, a renderer, a temperature) and a panel of lamps.
    static GameObject Plant()
    {
        // The Environment root is what UpdateListUnder scans at the end. Dynamic Object Base sits
        // between it and the pump, the same nesting PathTests builds.
        GameObject env = new GameObject("Environment");
        GameObject dob = new GameObject("Dynamic Object Base");
        dob.transform.SetParent(env.transform);
        // A primitive cube brings a Renderer, which ObjectStepsShowHideAndSwitch checks after
        // hiding and unhiding.
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.name = "Pump";
        pump.transform.SetParent(dob.transform);
        // At (0,0,10), a camera offset of 0,0,-5 lands at (0,0,5), and an object offset of 0,2,0
        // lands at (0,2,10), as MotionStepsMoveTheCameraAndObjects asserts.
        pump.transform.position = new Vector3(0, 0, 10);
        // The name "Pump 101" and ARDIID 101 are how scripts reach the pump as an asset (setdata
        // asset) and by id (within="#101").
        Identity id = pump.AddComponent<Identity>();
        id.Name = "Pump 101";
        id.ARDIID = 101;
        // Starts at "10", so a script's setproperty result can be told apart from the starting
        // value.
        SharedVariable t = pump.AddComponent<SharedVariable>();
        t.Name = "Temperature";
        t.Value = "10";
        GameObject panel = new GameObject("Panel");
        for (int i = 1; i <= 3; i++)
        {
            // Lamps start inactive, so an activate step shows up in activeSelf, and a deactivated
            // lamp drops out of GameObject.Find.
            GameObject lamp = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            lamp.name = "Lamp" + i;
            lamp.transform.SetParent(panel.transform);
            lamp.SetActive(false);
        }
        // Needs InteractionSystem.ISys, which the core scene provides, so Plant must follow
        // Offline or Client. It registers the pump's variable so that the name Pump.Temperature
        // resolves.
        InteractionSystem.ISys.UpdateListUnder(env);
        return pump;
    }

    /// <summary>
    /// A time scale of 10 makes scripted durations pass in a tenth of the frames. Tests that need
    /// real timing set it back to 1. One frame runs before any script starts.
    /// </summary>
    static void Offline()
    {
        core = Scene.Offline().gameObject;
        Time.timeScale = 10f;
        Scene.Frames(1);
    }

    /// <summary>
    /// Wraps the steps in a script element. Unless fades is true, it prepends the manualfade
    /// option, so only the fade test runs with the automatic fade.
    /// </summary>
    static ScriptSystem2 Run(string steps, bool fades = false)
    {
        return ScriptSystem2.Run(core, "<script>" + (fades ? "" : "<option name=\"manualfade\"/>") + steps + "</script>", "");
    }

    /// <summary>
    /// A destroyed Unity component compares as false, so !s turns true once the script has removed
    /// itself. Twenty seconds leaves room for the longest scripts.
    /// </summary>
    static void ToEnd(ScriptSystem2 s)
    {
        Assert.True(Scene.Until(() => !s, 20f));
    }

    /// <summary>
    /// The Next button becomes active at a waitforclick; it is clicked directly with a null event.
    /// Calling Next when no wait is pending fails after Until's default ten seconds.
    /// </summary>
    static void Next()
    {
        Assert.True(Scene.Until(() => core.GetComponent<ScriptSystemNewUI>().Next.activeInHierarchy));
        core.GetComponent<ScriptSystemNewUI>().Next.GetComponent<Button>().OnPointerClick(null);
    }

    [Fact]
    public void AScriptFileRunsItsStepsThenRemovesItsPlayer()
    {
        Offline();
        Plant();
        // A GUID in the name keeps runs from reading each other's script file.
        string file = Path.Combine(Path.GetTempPath(), "ardi-" + Guid.NewGuid().ToString("N") + ".xml");
        // The for loop runs INDEX from 1 to 3, so %INDEX% names Panel/Lamp1 to Panel/Lamp3; the
        // test checks the last one.
        File.WriteAllText(file, "<script><option name=\"manualfade\"/><setproperty target=\"Pump.Temperature\" amount=\"12\"/>" +
            "<marker name=\"again\"/><for start=\"1\" end=\"3\"><activate target=\"Panel/Lamp%INDEX%\"/></for></script>");
        ScriptSystem2 s = ScriptSystem2.RunFile(core, file);
        ToEnd(s);
        Assert.Equal("12", InteractionSystem.GetValue("Pump.Temperature"));
        Assert.True(GameObject.Find("Panel/Lamp3").activeSelf);
        Assert.Null(core.GetComponent<ScriptSystem2>());
        File.Delete(file);
    }

    // A script may open with an XML declaration; steps whose objects are missing finish quietly; the rules object
    // turned off comes back on; an indicator rises by its object's own height.
    [Fact]
    public void StepsWithMissingObjectsFinishAndTheRulesComeBack()
    {
        Offline();
        Plant();
        GameObject rules = new GameObject("Plant Rules");
        GameObject tank = GameObject.CreatePrimitive(PrimitiveType.Cube);
        tank.name = "Tank";
        tank.transform.position = new Vector3(0, 10, 10);
        // Most steps name Nowhere or Panel/Nothing, which match no object, and each must still
        // finish. The log is checked for "Trouble" and "Exception" afterwards.
        string script = "<?xml version=\"1.0\"?><script><option name=\"manualfade\"/>" +
            "<lookat target=\"Nowhere\" obj=\"Pump\"/><scriptunhide target=\"Nowhere\"/><rotatecamera target=\"Nowhere\"/>" +
            "<risingindicator target=\"Nowhere\" with=\"Panel/Lamp1\"/><pointat target=\"Pump\" with=\"Panel/Nothing\"/>" +
            "<setvalue target=\"Nowhere\" property=\"name\" value=\"x\"/><rulesystem on=\"no\"/><rulesystem on=\"yes\"/>" +
            "<risingindicator target=\"Tank\" with=\"Panel/Lamp1\"/><pause time=\"2\"/></script>";
        // Holds the highest y that the Lamp1 clone reaches. With Tank at y=10, the expected range
        // of 10.5 to 11.01 means the clone rose at most about one unit above the tank.
        float highest = float.MinValue;
        string log = Scene.Log(() =>
        {
            ScriptSystem2 s = ScriptSystem2.Run(core, script, "");
            Assert.True(Scene.Until(() =>
            {
                // Sampled inside the Until condition, so every frame's position counts, not only
                // the last.
                GameObject arrow = GameObject.Find("Lamp1(Clone)");
                if (arrow) highest = Mathf.Max(highest, arrow.transform.position.y);
                return !s;
            }, 20f));
        });
        Assert.DoesNotContain("Trouble", log);
        Assert.DoesNotContain("Exception", log);
        Assert.True(rules.activeSelf);
        Assert.InRange(highest, 10.5f, 11.01f);
    }

    [Fact]
    public void AServedScriptShowsItsCaptionAndPlaysItsVoiceOver()
    {
        using (ArdiServer.Server srv = Scene.Server())
        {
            // Not Offline(): the time scale stays at the 1 that Scene.New sets, so the voice-over
            // plays in real time.
            core = Scene.Offline().gameObject;
            Scene.Frames(1);
            GameObject pump = Plant();
            // Renamed to Pump101 so the served script's target Pump101.Temperature resolves;
            // Plant's other names stay as they are.
            pump.name = "Pump101";
            // The script comes over HTTP from the example site's scripts folder, on the server's
            // web port.
            ScriptSystem2 s = ScriptSystem2.RunFile(core, "http://127.0.0.1:" + srv.WebPort + "/scripts/welcome.xml");
            ScriptSystemNewUI ui = core.GetComponent<ScriptSystemNewUI>();
            Assert.True(Scene.Until(() => ui.Caption.text != ""));
            Assert.Equal("Welcome to Riverside Water Treatment", ui.Caption.text);
            Assert.True(Scene.Until(() => core.GetComponent<AudioSource>() && core.GetComponent<AudioSource>().clip != null));
            // A clip length of 0.4 seconds, to two decimal places, identifies the served
            // voice-over.
            Assert.Equal(0.4f, core.GetComponent<AudioSource>().clip.length, 2);
            ToEnd(s);
            Assert.Equal("21", InteractionSystem.GetValue("Pump101.Temperature"));
            Assert.False(ui.UI.activeSelf);
        }
    }

    [Fact]
    public void AScriptFadesInAndOutUnlessItsFadesAreManual()
    {
        Offline();
        // In real time the fade passes through alpha 0.3 to 0.7 slowly enough for a frame to see
        // it within two seconds.
        Time.timeScale = 1f;
        Image fade = core.GetComponent<ScriptSystemNewUI>().FadeTo;
        // fades is true, so manualfade is left out and the automatic fade runs around a
        // zero-length delay.
        ScriptSystem2 s = Run("<delay duration=\"0\"/>", true);
        Assert.True(fade.gameObject.activeSelf);
        Assert.True(Scene.Until(() => fade.color.a > 0.3f && fade.color.a < 0.7f, 2f));
        ToEnd(s);
        Assert.False(fade.gameObject.activeSelf);
    }

    [Fact]
    public void ObjectStepsShowHideAndSwitch()
    {
        Offline();
        GameObject pump = Plant();
        GameObject rules = new GameObject("Plant Rules");
        Renderer r = pump.GetComponent<Renderer>();
        ScriptSystem2 s = Run(
            "<hide target=\"Pump\"/><waitforclick caption=\"hidden\"/>" +
            "<unhide target=\"Pump\" includechildren=\"no\"/><hideobject target=\"Pump\"/><showobject target=\"Pump\"/>" +
            "<activate target=\"Panel/Lamp1\"/><deactivate target=\"Lamp1\"/><enable target=\"Panel\"/><disable target=\"Plant Rules\"/>" +
            "<behaviour target=\"Pump\" script=\"SharedVariable\" enable=\"no\"/><focus target=\"Environment\"/><rulesystem on=\"no\"/>");
        Next();
        Assert.Equal("hidden", core.GetComponent<ScriptSystemNewUI>().Caption.text);
        ToEnd(s);
        // hide, unhide, hideobject and showobject together leave the pump's renderer on at the
        // end.
        Assert.True(r.enabled);
        // GameObject.Find skips inactive objects, so false here shows that deactivate with the
        // bare name Lamp1 reached Panel/Lamp1, which activate had just turned on.
        Assert.False(GameObject.Find("Panel/Lamp1"));
        Assert.False(rules.activeSelf);
        Assert.False(pump.GetComponent<SharedVariable>().enabled);
    }

    [Fact]
    public void ALookTurnsItsObjectFromWhereItFacedAndNoFocusFinishes()
    {
        Offline();
        Plant();
        GameObject marker = new GameObject("Marker");
        marker.transform.position = new Vector3(0, 0, 5);
        marker.transform.rotation = Quaternion.Euler(0, 90, 0);
        Camera.main.transform.rotation = Quaternion.Euler(30, 0, 0);
        // focus none must finish with no target. At the waitforclick the marker faces the pump
        // along +z, from (0,0,5) to (0,0,10). After the script ends it is back at the
        // Euler(0,90,0) it started with.
        ScriptSystem2 s = Run("<focus target=\"none\"/><block/><lookat target=\"Pump\" obj=\"Marker\" timing=\"0.2\"/><block/><waitforclick/>");
        Next();
        Assert.True(Vector3.Angle(Vector3.forward, marker.transform.forward) < 0.5f);
        ToEnd(s);
        Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), marker.transform.rotation) < 0.5f);
    }

    [Fact]
    public void MotionStepsMoveTheCameraAndObjects()
    {
        Offline();
        GameObject pump = Plant();
        GameObject marker = new GameObject("Marker");
        Transform cam = Camera.main.transform;
        ScriptSystem2 s = Run(
            "<movecamera target=\"Pump\" offset=\"0,0,-5\"/><block/><waitforclick/>" +
            "<moveobject target=\"Marker\" to=\"Pump\" offset=\"0,2,0\" timing=\"0.5\"/><block/><waitforclick/>" +
            "<rotatecamera target=\"Marker\" duration=\"0.2\"/><lookat target=\"Pump\" obj=\"Marker\" timing=\"0.2\"/><cameralookat target=\"Pump\" timing=\"0.2\"/><block/>" +
            "<pointer target=\"Pump\" obj=\"Marker\" offset=\"0,0,-1\"/><block/><waitforclick/>" +
            "<pointat target=\"Pump\" with=\"Panel/Lamp2\"/><risingindicator target=\"Pump\" with=\"Panel/Lamp3\" duration=\"0.5\"/><delay duration=\"1\"/><waitforclick/>");
        Next();
        // The pump at (0,0,10) plus the offset (0,0,-5) gives (0,0,5), looking straight at the
        // pump along +z.
        Assert.Equal(new Vector3(0, 0, 5), cam.position);
        Assert.Equal(Vector3.forward, cam.forward);
        Next();
        Assert.Equal(new Vector3(0, 2, 10), marker.transform.position);
        Next();
        // The pointer step puts Marker at the pump plus (0,0,-1), which is (0,0,9), facing the
        // pump; this replaces the earlier moveobject position.
        Assert.Equal(new Vector3(0, 0, 9), marker.transform.position);
        Assert.Equal(Vector3.forward, marker.transform.forward);
        Next();
        // One child on the pump and one active SphereCollider are expected. FindObjectsOfType
        // skips the inactive lamps, so the collider belongs to an active lamp clone.
        Assert.Equal(1, pump.transform.childCount);
        Assert.Single(GameObject.FindObjectsOfType<SphereCollider>());
        ToEnd(s);
        // The child the pointing steps added is gone once the script ends.
        Assert.Equal(0, pump.transform.childCount);
    }

    [Fact]
    public void EffectStepsPlayAndEnd()
    {
        Offline();
        GameObject pump = Plant();
        ParticleSystem smoke = pump.AddComponent<ParticleSystem>();
        smoke.duration = 0.3f;
        Animation anim = pump.AddComponent<Animation>();
        anim.AddClip(new AnimationClip { name = "Spin", length = 0.5f }, "Spin");
        // Real time, so the 0.3 s emitter pulse and the animation run at their own lengths.
        Time.timeScale = 1f;
        // Resources.Root points at a fresh folder holding the site's voice-over copied as
        // chime.ogg, the file that playaudio /chime asks for.
        Resources.Root = Directory.CreateTempSubdirectory("ardi-res").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "site", "scripts", "welcome.ogg"), Path.Combine(Resources.Root, "chime.ogg"));
        ScriptSystem2 s = Run("<pulseemitter target=\"Pump\"/><emit target=\"Pump\"/><block/><playanimation target=\"Pump\" animationname=\"Spin\"/>" +
                              "<playaudio filename=\"/chime\"/><playvideo filename=\"intro.ogv\"/><waitforclick/>");
        Assert.True(smoke.isPlaying);
        Next();
        // By the first waitforclick the 0.3 s pulse has stopped, while the Spin animation is still
        // enabled.
        Assert.False(smoke.isPlaying);
        Assert.True(anim["Spin"].enabled);
        Assert.Equal("chime", core.GetComponent<AudioSource>().clip.name);
        ToEnd(s);
        // The AudioSource the script added is gone once it ends.
        Assert.False(core.GetComponent<AudioSource>());
    }

    [Fact]
    public void FlowStepsWaitAsTheirCodeSays()
    {
        Offline();
        Plant();
        Time.timeScale = 5f;
        float start = Time.time;
        ScriptSystem2 s = Run("<comment text=\"Watch the pump\"/><pause time=\"0.3\"/><delay duration=\"0.2\"/><cancel/><repeat/><fadeto/><fadefrom/>");
        Assert.True(core.GetComponent<ScriptSystemNewUI>().UI.activeSelf);
        Assert.Equal("Watch the pump", core.GetComponent<ScriptSystemNewUI>().Caption.text);
        ToEnd(s);
        // Time.time counts scaled time. The script must take at least 2.5 of it, which is more
        // than the pause and delay give together (0.5).
        Assert.True(Time.time - start >= 2.5f);
        Assert.False(core.GetComponent<ScriptSystemNewUI>().UI.activeSelf);
    }

    [Fact]
    public void DataStepsSetAndAnimateProperties()
    {
        Offline();
        GameObject pump = Plant();
        SharedVariable t = pump.GetComponent<SharedVariable>();
        // animateproperty names just Temperature within #101, so the variable is looked up under
        // the asset with ARDIID 101.
        ScriptSystem2 s = Run("<setproperty target=\"Pump.Temperature\" amount=\"20\"/><animateproperty target=\"Temperature\" within=\"#101\" value=\"40\" duration=\"0.5\"/><block/><waitforclick/>" +
                              "<animatepropertysmooth target=\"Pump.Temperature\" value=\"0\" duration=\"0.5\"/><block/><waitforclick/>" +
                              "<curveproperty target=\"Pump.Temperature\" curve=\"0=*:0.5=8\"/><setvalue target=\"Pump\" property=\"tag\" value=\"Highlighted\"/><waitforclick/>");
        Next();
        Assert.Equal("40", t.Value);
        Next();
        Assert.Equal("0", t.Value);
        Next();
        Assert.Equal("Highlighted", pump.tag);
        ToEnd(s);
        // The tag set by setvalue is back to Untagged after the script ends.
        Assert.Equal("Untagged", pump.tag);
        // The curve is still checked after the script's end, so the test waits for its last point,
        // 8.
        Assert.True(Scene.Until(() => t.Value == "8"));
    }

    [Fact]
    public void LiveDataStepsInjectPauseAndResume()
    {
        using (ArdiServer.Server srv = Scene.Server())
        {
            // The first argument stands where the program name would, and --server gives the
            // replacement server's web address.
            ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + srv.WebPort);
            core = c.gameObject;
            Time.timeScale = 10f;
            SharedVariable t = Plant().GetComponent<SharedVariable>();
            DynamicServerSource dss = c.GetComponent<DynamicServerSource>();
            dss.AddData(t, "101:1:measurement");
            SharedVariable status = t.gameObject.AddComponent<SharedVariable>();
            status.Name = "Status";
            dss.AddData(status, "101:4:state");
            // Waits for both bound variables to take the site's live values and for the client to
            // hold ARDI properties before any setdata runs.
            Assert.True(Scene.Until(() => t.Value == "18.5" && status.Value == "1" && c.ARDIProperties.Count > 0));
            // The second setdata writes the Status variable, which was added after Plant's
            // registration. The animatedata asset is written "pump 101", and the test expects it
            // to reach Pump 101 anyway.
            ScriptSystem2 s = Run("<setdata asset=\"Pump 101\" property=\"Temperature\" value=\"33\"/><setdata asset=\"Pump 101\" property=\"Status\" value=\"0\"/><waitforclick/>" +
                                  "<animatedata asset=\"pump 101\" property=\"Temperature\" value=\"43\" duration=\"0.3\"/><pauselivedata/><block/><waitforclick/><resumelivedata/>");
            Next();
            Assert.Equal("33", t.Value);
            Assert.Equal("0", status.Value);
            Next();
            Assert.Equal("43", t.Value);
            // Live data is paused while the script waits, and resumelivedata turns the pause off
            // again before the end.
            Assert.True(dss.Paused);
            ToEnd(s);
            Assert.False(dss.Paused);
        }
    }

    [Fact]
    public void VisionStepsTurnDisplayModesAndValuesOff()
    {
        Offline();
        GameObject pump = Plant();
        DisplayMode mode = pump.AddComponent<DisplayMode>();
        // disablevision on Environment reaches the pump below it, and enablevision on the pump
        // undoes it.
        ScriptSystem2 s = Run("<disablevision target=\"Environment\"/><waitforclick/><enablevision target=\"Pump\"/><refreshvision/>");
        Next();
        Assert.False(mode.enabled);
        Assert.False(pump.GetComponent<SharedVariable>().Visible);
        ToEnd(s);
        Assert.True(mode.enabled);
        Assert.True(pump.GetComponent<SharedVariable>().Visible);
    }
}
