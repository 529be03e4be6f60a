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

        // The uGUI Buttons and InputFields built below take their events through an EventSystem in
        // the scene.
        new GameObject("EventSystem").AddComponent<EventSystem>();

        // The camera rides a rig that the mouse look turns (MouseMovement, the control method that ControlSystem
        // hands LookAt and SetRotation to), so that what the scripts do to the camera itself is not overwritten.
        GameObject rig = new GameObject("CameraRig");
        rig.AddComponent<MouseMovement>();

        // Built inactive, so that what the scene holds disabled never starts enabled.
        GameObject core = new GameObject("DataCore");
        core.SetActive(false);
        core.transform.SetParent(rig.transform);
        // Camera.main returns an enabled Camera on an object tagged MainCamera. This tag and the
        // Camera added next are what let the core be found that way once it is active.
        core.tag = "MainCamera";
        core.AddComponent<Camera>();
        core.AddComponent<AudioListener>();
        core.AddComponent<DataCore>();
        // server and live are kept for wiring further down: server goes to CollabPanel, and live
        // is joined to the recorder.
        ARDIServer server = core.AddComponent<ARDIServer>();
        DynamicServerSource live = core.AddComponent<DynamicServerSource>();
        core.AddComponent<InteractionSystem>();
        core.AddComponent<ControlSystem>();
        core.AddComponent<Escapable>();
        FaderSystem fader = core.AddComponent<FaderSystem>();
        // Shader.Find gives null for a shader name that is not loaded, and that null is stored as
        // is; the same holds for each ARDI shader below.
        fader.DefaultShader = Shader.Find("Transparent/Diffuse");
        fader.DefaultAlphaColour = "_Color";
        core.AddComponent<ShaderHistory>();
        // The script panel gets a hidden root holding a Caption text, a hidden Next button whose
        // click calls NextButtonPressed, and a Cancel object with no Button. FadeTo is a hidden
        // Image. These are plain GameObjects with a Transform, not the RectTransform that Node
        // gives.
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
        // The chained assignments put one DataChangeRecorder both in live.Recorder and in the
        // local. Likewise one playback is both recorder.HistorySource and history, so live,
        // recorder and history end up pointing at each other both ways.
        DataChangeRecorder recorder = live.Recorder = core.AddComponent<DataChangeRecorder>();
        ARDIHistoryPlayback history = recorder.HistorySource = core.AddComponent<ARDIHistoryPlayback>();
        recorder.LiveSource = live;
        history.Recorder = recorder;
        core.AddComponent<RelationshipDetails>();
        core.AddComponent<SearchIndex>();
        core.AddComponent<FilterSystem>();
        core.AddComponent<PropertyDisplay>();
        core.AddComponent<AlertHandler>();
        // The scene's material and texture assets, in their plainest form.
        DisplayModeBase modes = core.AddComponent<DisplayModeBase>();
        modes.DefaultVariableMaterial = new Material(Shader.Find("ARDI/Variable")) { name = "Variable" };
        modes.DefaultVariableFlowMaterial = new Material(Shader.Find("ARDI/VariableFlow")) { name = "VariableFlow" };
        modes.DefaultDiscreteMaterial = new Material(Shader.Find("ARDI/Discrete")) { name = "Discrete" };
        modes.OtherMaterial = new Material(Shader.Find("ARDI/Other")) { name = "Other" };
        // The two scales are 256 by 1 textures and Black is 1 by 1; none of their pixels is filled
        // here.
        modes.DefaultScale = new Texture2D(256, 1) { name = "Scale" };
        modes.DefaultDiffScale = new Texture2D(256, 1) { name = "DifferentialScale" };
        modes.Black = new Texture2D(1, 1) { name = "Black" };
        // The same AOEEngine is both a component on the core and the display modes' AOERenderer.
        AOEEngine aoe = modes.AOERenderer = core.AddComponent<AOEEngine>();
        aoe.AOEMaterial = new Material(Shader.Find("ARDI/AOE")) { name = "AOE" };
        aoe.AOEPointMaterial = new Material(Shader.Find("ARDI/AOEPoint")) { name = "AOEPoint" };
        // The solid and incomplete materials share one shader but are separate instances, so a
        // change to one leaves the other as it is.
        aoe.SolidMaterial = new Material(Shader.Find("ARDI/AOESolid")) { name = "AOESolid" };
        aoe.IncompleteSolidMaterial = new Material(Shader.Find("ARDI/AOESolid")) { name = "AOEIncomplete" };
        // Because it is disabled before the core is activated, the AOE engine still gets Awake
        // then, but its OnEnable, Start and Update wait until something enables it.
        aoe.enabled = false;

        // The collaboration objects are added while the core is still inactive, so their fields
        // are set before any Awake or OnEnable on the core runs.
        CollabPanel(core, server);

        // Activating the core is what runs Awake for the components added above and OnEnable for
        // the enabled ones, with every reference already assigned.
        core.SetActive(true);
        return core;
    }

    /// <summary>
    /// Makes a UI child: a RectTransform object placed under parent with worldPositionStays false,
    /// so it sits at local zero in the parent's space and is set active or inactive as asked.
    /// </summary>
    static GameObject Node(string name, GameObject parent, bool active = true)
    {
        GameObject g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent.transform, false);
        g.SetActive(active);
        return g;
    }

    /// <summary>
    /// A Text on a new active Node, used for every label, name and notice in the panel.
    /// </summary>
    static Text Label(string name, GameObject parent)
    {
        return Node(name, parent).AddComponent<Text>();
    }

    // The collaboration menu ("Icons", beside which the username prompt opens) with its group, chat, voice and
    // share tabs; each list's row template sits inactive in the list's first child, where its copies go.
    // The share handlers sit on the connection's own object, where it looks for them.
    static void CollabPanel(GameObject core, ARDIServer server)
    {
        // The connection is both a component on the core and server.CollabUI. It starts disabled,
        // so its OnEnable, Start and Update wait until it is enabled.
        CollabConnection collab = server.CollabUI = core.AddComponent<CollabConnection>();
        collab.enabled = false;
        // These three Buttons sit on new root objects, outside the Icons tree, and get no
        // listeners here.
        collab.CollabButton = new GameObject("CollabButton").AddComponent<Button>();
        collab.MessageButton = new GameObject("MessageButton").AddComponent<Button>();
        collab.ScreenShotButton = new GameObject("ScreenShotButton").AddComponent<Button>();
        // Icons and every tab under it start inactive. The username label is its first child and
        // is also entered in the connection's UsernameIndicators.
        GameObject icons = collab.ButtonIcons = Node("Icons", core, false);
        Text username = Label("Username", icons);
        collab.UsernameIndicators.Add(username);

        // The shared prompt: OK calls Submit, which hides the whole PopupText object unless an
        // entry is required and blank, and the Cancel button calls Cancel. Its Panel is what
        // PopupAt moves.
        collab.PopupText = Node("PopupText", core, false).AddComponent<PopupTextEntry>();
        collab.PopupText.Panel = Node("Panel", collab.PopupText.gameObject);
        collab.PopupText.Heading = Label("Heading", collab.PopupText.Panel);
        collab.PopupText.Entry = Node("Entry", collab.PopupText.Panel).AddComponent<InputField>();
        Node("OK", collab.PopupText.Panel).AddComponent<Button>().onClick.AddListener(collab.PopupText.Submit);
        Node("Cancel", collab.PopupText.Panel).AddComponent<Button>().onClick.AddListener(collab.PopupText.Cancel);
        // Renaming, through a UsernameHandler on the username label, and adding groups, through
        // the AddGroup handler below, both use this one prompt.
        UsernameHandler rename = username.gameObject.AddComponent<UsernameHandler>();
        rename.CollabUI = collab;
        rename.PopupText = collab.PopupText;

        collab.GroupTab = Node("Groups", icons, false);
        collab.ChannelList = Node("ChannelList", collab.GroupTab);
        GameObject groups = Node("Content", collab.ChannelList);
        collab.GroupPrefab = Node("Group", groups, false);
        Label("Name", collab.GroupPrefab);
        // The join icon is a child of the group template, so every copy of that row carries its
        // own UICollabJoinGroup.
        Node("JoinIcon", collab.GroupPrefab).AddComponent<UICollabJoinGroup>();
        // The contact template shares the groups' Content. Its CollabContactUI gets the connection
        // and its Message and Share icons.
        collab.ContactPrefab = Node("Contact", groups, false);
        Label("Name", collab.ContactPrefab);
        CollabContactUI contact = collab.ContactPrefab.AddComponent<CollabContactUI>();
        contact.Collab = collab;
        contact.MessageIcon = Node("Message", collab.ContactPrefab);
        contact.ShareIcon = Node("Share", collab.ContactPrefab);
        // The room controls start hidden inside the group tab and hold the room name field.
        collab.RoomControls = Node("RoomControls", collab.GroupTab, false);
        collab.RoomNameField = Node("RoomName", collab.RoomControls).AddComponent<InputField>();
        GroupHandler addGroup = Node("AddGroup", collab.GroupTab).AddComponent<GroupHandler>();
        addGroup.CollabUI = collab;
        addGroup.PopupText = collab.PopupText;

        collab.MessageTab = Node("Messages", icons, false);
        // The chat session lives on the Messages tab itself and is linked back to the connection.
        TextChatSession chat = collab.ChatSession = collab.MessageTab.AddComponent<TextChatSession>();
        chat.Connection = collab;
        chat.LogList = Node("Log", collab.MessageTab);
        chat.LogList.AddComponent<ScrollRect>();
        GameObject log = Node("Content", chat.LogList);
        chat.IncomingPrefab = Node("Incoming", log, false);
        chat.OutgoingPrefab = Node("Outgoing", log, false);
        chat.IncomingSharePrefab = Node("IncomingShare", log, false);
        // Every message template gets Name and Time labels plus a third label. Incoming and
        // Outgoing get Content, while IncomingShare gets Action, so it ends with Name, Time and
        // Action.
        foreach (GameObject row in new[] { chat.IncomingPrefab, chat.OutgoingPrefab, chat.IncomingSharePrefab })
            foreach (string part in new[] { "Name", "Time", row == chat.IncomingSharePrefab ? "Action" : "Content" })
                Label(part, row);
        // Only the incoming share template carries MessageShareData, tied to both the connection
        // and the chat session.
        MessageShareData share = chat.IncomingSharePrefab.AddComponent<MessageShareData>();
        share.CollabUI = collab;
        share.TextChatUI = chat;
        // The entry field, the To label and the placeholder are direct children of the Messages
        // tab, beside the log rather than inside it.
        chat.Field = Node("Field", collab.MessageTab).AddComponent<InputField>();
        chat.UsernameText = Label("To", collab.MessageTab);
        chat.MessagePlaceholder = Label("Placeholder", collab.MessageTab);

        collab.VoiceTab = Node("Voice", icons, false);
        collab.VoiceChatSpecial = Label("Notice", collab.VoiceTab);
        collab.ShareTab = Node("Shares", icons, false);
        collab.ShareList = Node("ShareList", collab.ShareTab);
        // The share template sits inactive in a Content node made inline under ShareList, and its
        // UIShareAction already points at the connection.
        collab.SharePrefab = Node("Share", Node("Content", collab.ShareList), false);
        Label("Name", collab.SharePrefab);
        collab.SharePrefab.AddComponent<UIShareAction>().Connection = collab;
        // The share notice is a separate inactive tab under Icons, with one Notice label.
        collab.ShareNoticeTab = Node("ShareNotice", icons, false);
        collab.ShareNoticeText = Label("Notice", collab.ShareNoticeTab);

        core.AddComponent<ShareJoinGroup>();
        core.AddComponent<ShareURL>();
        core.AddComponent<ShareShowAsset>();
        core.AddComponent<ShareSelectAsset>();
        core.AddComponent<ShareAddPin>();
        core.AddComponent<ShareSendPinList>();
        core.AddComponent<ShareSendScreen>();
        core.AddComponent<BroadcastHandler>();
    }
}
