// The start: Unity would load the client's scene; no scene is written, so this builds its core objects with the
// project's real components, joined as the scene joins them (its inspector references).
// The scripts find the core both as GameObject "DataCore" and as Camera.main (DataCore.GetCore, ARDIHistoryPlayback,
// DisplayModeBase, playvideo): the scene's DataCore is its main camera.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class CoreScene
{
    public static GameObject Build()
    {
        // No run sends discovery to the broadcast address: it goes to this machine.
        ARDI.AutoDiscoveryClient.BroadcastAddress = "127.0.0.1";

        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The camera rides a rig that the mouse look turns (MouseMovement, the control method that ControlSystem
        // hands LookAt and SetRotation to), so that what the scripts do to the camera itself is not overwritten.
        GameObject rig = new GameObject("CameraRig");
        rig.AddComponent<MouseMovement>();

        // Built inactive, so that what the scene holds disabled never starts enabled.
        GameObject core = new GameObject("DataCore");
        core.SetActive(false);
        core.transform.SetParent(rig.transform);
        core.tag = "MainCamera";
        core.AddComponent<Camera>();
        core.AddComponent<AudioListener>();
        core.AddComponent<DataCore>();
        ARDIServer server = core.AddComponent<ARDIServer>();
        DynamicServerSource live = core.AddComponent<DynamicServerSource>();
        core.AddComponent<InteractionSystem>();
        core.AddComponent<ControlSystem>();
        core.AddComponent<Escapable>();
        FaderSystem fader = core.AddComponent<FaderSystem>();
        fader.DefaultShader = Shader.Find("Transparent/Diffuse");
        fader.DefaultAlphaColour = "_Color";
        core.AddComponent<ShaderHistory>();
        ScriptSystemNewUI scriptUI = core.AddComponent<ScriptSystemNewUI>();
        scriptUI.UI = new GameObject("ScriptPanel");
        scriptUI.UI.SetActive(false);
        scriptUI.Caption = new GameObject("Caption").AddComponent<Text>();
        scriptUI.Caption.transform.SetParent(scriptUI.UI.transform);
        scriptUI.Next = new GameObject("Next");
        scriptUI.Next.transform.SetParent(scriptUI.UI.transform);
        scriptUI.Next.AddComponent<Button>().onClick.AddListener(scriptUI.NextButtonPressed);
        scriptUI.Next.SetActive(false);
        scriptUI.Cancel = new GameObject("Cancel");
        scriptUI.Cancel.transform.SetParent(scriptUI.UI.transform);
        scriptUI.FadeTo = new GameObject("Fade").AddComponent<Image>();
        scriptUI.FadeTo.gameObject.SetActive(false);
        DataChangeRecorder recorder = live.Recorder = core.AddComponent<DataChangeRecorder>();
        ARDIHistoryPlayback history = recorder.HistorySource = core.AddComponent<ARDIHistoryPlayback>();
        recorder.LiveSource = live;
        history.Recorder = recorder;
        core.AddComponent<RelationshipDetails>();
        core.AddComponent<SearchIndex>();
        core.AddComponent<FilterSystem>();
        core.AddComponent<PropertyDisplay>();
        // The scene's material and texture assets, in their plainest form.
        DisplayModeBase modes = core.AddComponent<DisplayModeBase>();
        modes.DefaultVariableMaterial = new Material(Shader.Find("ARDI/Variable")) { name = "Variable" };
        modes.DefaultVariableFlowMaterial = new Material(Shader.Find("ARDI/VariableFlow")) { name = "VariableFlow" };
        modes.DefaultDiscreteMaterial = new Material(Shader.Find("ARDI/Discrete")) { name = "Discrete" };
        modes.OtherMaterial = new Material(Shader.Find("ARDI/Other")) { name = "Other" };
        modes.DefaultScale = new Texture2D(256, 1) { name = "Scale" };
        modes.DefaultDiffScale = new Texture2D(256, 1) { name = "DifferentialScale" };
        modes.Black = new Texture2D(1, 1) { name = "Black" };
        AOEEngine aoe = modes.AOERenderer = core.AddComponent<AOEEngine>();
        aoe.AOEMaterial = new Material(Shader.Find("ARDI/AOE")) { name = "AOE" };
        aoe.AOEPointMaterial = new Material(Shader.Find("ARDI/AOEPoint")) { name = "AOEPoint" };
        aoe.SolidMaterial = new Material(Shader.Find("ARDI/AOESolid")) { name = "AOESolid" };
        aoe.IncompleteSolidMaterial = new Material(Shader.Find("ARDI/AOESolid")) { name = "AOEIncomplete" };
        aoe.enabled = false;

        CollabConnection collab = server.CollabUI = core.AddComponent<CollabConnection>();
        collab.enabled = false;
        collab.CollabButton = new GameObject("CollabButton").AddComponent<Button>();
        collab.MessageButton = new GameObject("MessageButton").AddComponent<Button>();
        collab.ScreenShotButton = new GameObject("ScreenShotButton").AddComponent<Button>();

        core.SetActive(true);
        return core;
    }
}
