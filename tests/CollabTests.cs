using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Collaboration between the client and another user of the replacement server's collaboration service; the other
// user is the client library itself on its own connection. The client's voice goes to port 1229.
public class CollabTests
{
    class Peer : ColabClient.CollabClient
    {
        public readonly List<string> Heard = new List<string>();
        public override void NewTextMessage(string Msg, uint From, bool IsPrivate)
        {
            Heard.Add((IsPrivate ? "private:" : "") + Msg);
        }
    }

    static Peer Visitor(ArdiServer.Server s)
    {
        Peer p = new Peer();
        Assert.True(p.Connect("127.0.0.1:" + s.CollabPort, "visitor", ""));
        return p;
    }

    static bool Until(Peer p, System.Func<bool> condition)
    {
        return Scene.Until(() => { p.Update(); return condition(); });
    }

    static string[] Rows(GameObject list)
    {
        return list.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    }

    // A button of the start's text popup, clicked.
    static void Click(PopupTextEntry popup, string button)
    {
        popup.Panel.transform.Find(button).GetComponent<Button>().OnPointerClick(null);
    }

    static CollabConnection Connected(ArdiServer.Server s, out Peer visitor)
    {
        ARDIServer c = Scene.Client("ArdiClient", "--server", "127.0.0.1:" + s.WebPort);
        CollabConnection collab = c.CollabUI;
        visitor = Visitor(s);
        Peer v = visitor;
        Assert.True(Until(v, () => v.IsConnected && v.Users.Count == 2 && collab.ChannelID == 1));
        return collab;
    }

    [Fact]
    public void TheClientJoinsItsGroupAndChatsWithAnotherUser()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            CollabConnection collab = Connected(s, out Peer visitor);
            string me = System.Environment.MachineName;
            Assert.Equal(me, collab.Username);
            Assert.Equal(me, collab.UsernameIndicators[0].text);
            Assert.True(collab.PopupText.gameObject.activeSelf);
            Click(collab.PopupText, "Cancel");
            Assert.False(collab.PopupText.gameObject.activeSelf);
            Assert.True(collab.CollabButton.gameObject.activeSelf);
            Assert.True(Until(visitor, () => Rows(collab.ChannelList).SequenceEqual(new[] { "Operators", me, "Announcements", "General", "visitor" })));

            visitor.MoveToChannel(1);
            Assert.True(Until(visitor, () => Rows(collab.ChannelList).SequenceEqual(new[] { "Operators", "visitor", me, "Announcements", "General" })));
            TextChatSession chat = collab.ChatSession;
            chat.GroupID = 1;
            chat.Field.text = "Pump 101 runs hot";
            chat.SendTextMessage();
            Assert.True(Until(visitor, () => visitor.Heard.Contains("Pump 101 runs hot") && Rows(chat.LogList).Contains("You")));

            visitor.SendTextMessageToUser("On my way", CollabConnection.GetServerUserIDFromName(me));
            Assert.True(Until(visitor, () => Rows(chat.LogList).Contains("visitor[Private]") && Rows(chat.LogList).Contains("On my way")));
            Assert.True(collab.MessageReady);
            collab.MessageSeen();
            Assert.False(collab.MessageReady);

            CollabContactUI row = collab.ChannelList.GetComponentsInChildren<CollabContactUI>().First(r => r.Name == "visitor");
            row.MessageUser();
            Assert.True(collab.MessageTab.activeSelf);
            chat.UserID = collab.ConnectedTo;
            chat.GroupID = -1;
            chat.Field.text = "Thanks";
            chat.SendTextMessage();
            Assert.True(Until(visitor, () => visitor.Heard.Contains("private:Thanks")));

            collab.AddGroupStart();
            collab.RoomNameField.text = "Night Shift";
            collab.AddGroupFinish();
            Assert.True(Until(visitor, () => visitor.Channels.Any(g => g.Name == "Night Shift") && Rows(collab.ChannelList).Contains("Night Shift")));
            collab.ChannelList.GetComponentsInChildren<UICollabJoinGroup>().First(j => j.GroupID == visitor.Channels.First(g => g.Name == "Night Shift").ID).JoinGroup();
            Assert.True(Until(visitor, () => collab.ChannelName() == "Night Shift"));

            // A full-screen panel hides the overlays while it is open.
            GameObject overlay = new GameObject("Overlay");
            collab.DisableObjects.Add(overlay);
            GameObject panel = new GameObject("Panel");
            panel.SetActive(false);
            panel.AddComponent<OverlayDisabler>();
            panel.SetActive(true);
            Assert.False(overlay.activeSelf);
            panel.SetActive(false);
            Assert.True(overlay.activeSelf);

            // A group's message is shown as one that came in.
            chat.NewMessageFromGroup("Valve 3 is open", "visitor", 2);
            Assert.Equal("Incoming(Clone)", chat.LogList.GetComponentsInChildren<Text>().Last(t => t.text == "Valve 3 is open").transform.parent.name);

            // A login in the server's address names the user, with or without a password.
            Peer guest = new Peer(), inspector = new Peer();
            Assert.True(guest.Connect("guest:secret@127.0.0.1:" + s.CollabPort, "", ""));
            Assert.True(inspector.Connect("inspector@127.0.0.1:" + s.CollabPort, "", ""));
            Assert.True(Until(visitor, () => { guest.Update(); inspector.Update(); return visitor.Users.Any(u => u.Name == "guest") && visitor.Users.Any(u => u.Name == "inspector"); }));

            // Connecting afresh while a user is chosen for messages.
            int was = visitor.Users.First(u => u.Name == me).ID;
            collab.enabled = false;
            collab.enabled = true;
            Assert.True(Until(visitor, () => visitor.Users.Any(u => u.Name == me && u.ID != was)));
        }
    }

    [Fact]
    public void SharesGoBothWaysAndAPresenterIsFollowed()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            CollabConnection collab = Connected(s, out Peer visitor);
            visitor.MoveToChannel(1);
            collab.Share();
            GameObject shares = collab.ShareList;
            Assert.Equal(new[] { "Ask To Join Group", "Send A URL" }, Rows(shares).Take(2));
            UIShareAction url = shares.GetComponentsInChildren<UIShareAction>().First(a => a.Handle is ShareURL);
            Assert.True(Until(visitor, () => visitor.Users.First(u => u.Name == "visitor").ChannelID == 1));
            url.Share();
            Assert.False(collab.ShareTab.activeSelf);
            Assert.True(Until(visitor, () => visitor.Heard.Contains("SHARE^URL^http://www.google.com.au")));

            visitor.SendTextMessage("SHARE^JOINGROUP^2|Announcements");
            GameObject log = collab.ChatSession.LogList;
            Assert.True(Until(visitor, () => Rows(log).Contains("visitor would like you to join the Announcements group")));
            log.GetComponentInChildren<MessageShareData>().AcceptShare();
            Assert.True(Until(visitor, () => collab.ChannelID == 2));

            // The presenter: confirmed, it sends its camera pose until it stops.
            visitor.MoveToChannel(2);
            Assert.True(Until(visitor, () => visitor.Users.First(u => u.Name == "visitor").ChannelID == 2));
            // Where a comma is the decimal separator too, the pose goes and comes in the same form.
            System.Globalization.CultureInfo comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            System.Globalization.CultureInfo.CurrentCulture = comma;
            Transform rig = Camera.main.transform.parent;
            rig.position = new Vector3(1.5f, 0, 0);
            visitor.SendTextMessage("CONFIRMBROADCAST^" + CollabConnection.GetSessionID());
            Assert.True(Until(visitor, () => collab.IsBroadcasting && visitor.Heard.Any(m => m.StartsWith("BROADCAST^UPDATECAMERA^1.5,0,0|"))));
            new GameObject("Stop").AddComponent<StopBroadcasting>().CancelBroadcast();
            Assert.True(Until(visitor, () => visitor.Heard.Contains("BROADCAST^CANCELBROADCAST^" + CollabConnection.GetSessionID())));

            // Following one: once its confirmation arrives, its broadcasts are applied unasked.
            collab.ConfirmWaiting.Add("BROADCAST");
            visitor.SendTextMessage("CONFIRM^BROADCAST^" + visitor.SessionID);
            Assert.True(Until(visitor, () => collab.BroadcasterID == visitor.SessionID));
            visitor.SendTextMessage("BROADCAST^UPDATECAMERA^1.5,2,3|0,0,0,1");
            Assert.True(Until(visitor, () => rig.position == new Vector3(1.5f, 2, 3)));
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            visitor.SendTextMessage("BROADCAST^JOINGROUP^1|Operators");
            Assert.True(Until(visitor, () => collab.ChannelID == 1));
        }
    }

    [Fact]
    public void PinListsAndPinsAreShared()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            CollabConnection collab = Connected(s, out Peer visitor);
            visitor.MoveToChannel(1);
            Assert.True(Until(visitor, () => visitor.Users.First(u => u.Name == "visitor").ChannelID == 1));
            PinList pins = PinTests.Board();
            Scene.Frames(1);
            PinList.AddPin("Inlet Temperature", "101:1:measurement", "{0:0.0} C", "101");
            collab.SendShare(collab.GetComponent<ShareSendPinList>());
            Assert.True(Until(visitor, () => visitor.Heard.Any(m => m.StartsWith("SHARE^SENDPINLIST^") && m.Split('^')[2].Split(';').Contains("Inlet Temperature|101:1:measurement|{0:0.0} C"))));

            visitor.SendTextMessage("SHARE^SENDPINLIST^Filter Flow|102:3:measurement|{0:0} l/s");
            GameObject log = collab.ChatSession.LogList;
            Assert.True(Until(visitor, () => Rows(log).Contains("visitor is asking to send you a list of pins")));
            log.GetComponentInChildren<MessageShareData>().AcceptShare();
            Assert.Equal("{0:0} l/s", PinTests.PinnedValue(pins, "Filter Flow").Format);

            SharedVariable state = Scene.Var("Pump101", "Run", "");
            collab.GetComponent<DynamicServerSource>().AddData(state, "101:4:state");
            visitor.SendTextMessage("SHARE^ADDPIN^Pump101.Run");
            Assert.True(Until(visitor, () => log.GetComponentsInChildren<MessageShareData>().Length == 2));
            log.GetComponentsInChildren<MessageShareData>()[1].AcceptShare();
            Assert.NotNull(PinTests.PinnedValue(pins, "Run"));
        }
    }

    [Fact]
    public void ARenamedUserReconnectsAndKeepsItsSettings()
    {
        using (ArdiServer.Server s = Scene.Server())
        {
            CollabConnection collab = Connected(s, out Peer visitor);
            UsernameHandler rename = collab.ButtonIcons.GetComponentInChildren<UsernameHandler>(true);
            rename.ChangeUserNameClick();
            collab.PopupText.Entry.text = "Shift Lead";
            Click(collab.PopupText, "OK");
            Assert.Equal("Shift Lead", PlayerPrefs.GetString("ARDICollabUser"));
            Assert.True(Until(visitor, () => visitor.Users.Select(u => u.Name).OrderBy(n => n).SequenceEqual(new[] { "Shift Lead", "visitor" })));
            Assert.True(Until(visitor, () => visitor.Users.First(u => u.Name == "Shift Lead").ChannelID == 1));

            Assert.True(Until(visitor, () => collab.CollabButton.gameObject.activeSelf));
            CollabConnection.SetConfigurationItem("Layout", "Wide");
            System.Net.Http.HttpClient web = new System.Net.Http.HttpClient();
            Assert.True(Until(visitor, () => web.GetStringAsync("http://127.0.0.1:" + s.WebPort + "/share/getusersettings?user=Shift%20Lead").Result.Contains("<Layout>Wide</Layout>")));
            collab.HandleUserName("Shift Lead");
            Assert.True(Until(visitor, () => CollabConnection.GetConfigurationItem("Layout") == "Wide"));
        }
    }

    static int Voices() { return Camera.main.GetComponents<AudioSource>().Count(a => a.clip != null && a.clip.name == "Voice Chat Circular Audio Buffer" && a.isPlaying); }

    // The client hears itself back in echo mode and the visitor beside it, each on its own source, until both stop.
    [Fact]
    public void PushToTalkIsHeardBackInEchoModeBesideAnotherSpeaker()
    {
        using (ArdiServer.Server s = Scene.Server(voicePort: 1229))
        {
            CollabConnection collab = Connected(s, out Peer visitor);
            visitor.MoveToChannel(1);
            Assert.True(Until(visitor, () => visitor.Users.First(u => u.Name == "visitor").ChannelID == 1));
            collab.PTTDown();
            Scene.Frames(1);
            System.Threading.Thread.Sleep(300);
            Assert.True(Until(visitor, () => { visitor.VCC.SendVoiceData(new float[1600]); return Voices() == 2; }));
            collab.PTTUp();
            Assert.True(Until(visitor, () => Voices() == 0));

            // Held past the microphone's ten-second clip, the voice goes on.
            Time.timeScale = 20f;
            collab.PTTDown();
            float end = Time.time + 60f;
            Assert.True(Until(visitor, () => { visitor.VCC.SendVoiceData(new float[1600]); return Time.time > end; }));
            Assert.Equal(2, Voices());

            // Voice tunnelled through the collaboration connection plays as it was spoken.
            NSpeex.SpeexEncoder encoder = new NSpeex.SpeexEncoder(NSpeex.BandMode.UltraWide);
            short[] tone = Enumerable.Range(0, 6400).Select(i => (short)(16000 * System.Math.Sin(i * 0.1))).ToArray();
            byte[] coded = new byte[8000];
            coded = coded.Take(encoder.Encode(tone, 0, tone.Length, coded, 0, coded.Length)).ToArray();
            new UnityCollabClient().NewSpeexData(coded, 0, 0);
            AudioClip heard = Camera.main.GetComponents<AudioSource>().First(a => a.clip != null && a.clip.name == "Incoming Audio").clip;
            float[] samples = new float[heard.samples];
            heard.GetData(samples, 0);
            Assert.InRange(samples.Max(System.Math.Abs), 0.3f, 0.7f);
        }
    }

    // Quitting closes the voice socket under its listener, which must end quietly: an error there ends the process.
    [Fact]
    public void QuittingLeavesTheServerAndEndsTheVoiceListener()
    {
        using (ArdiServer.Server s = Scene.Server(voicePort: 1229))
        {
            Connected(s, out Peer visitor);
            System.Threading.Thread.Sleep(500);
            Application.Quit();
            Player.Run();
            System.Threading.Thread.Sleep(300);
            Assert.True(Until(visitor, () => visitor.Users.Count == 1));
        }
    }

    [Fact]
    public void VoiceSequenceNumbersRoundTrip()
    {
        foreach (ulong n in new ulong[] { 0x7f, 0x3fff })
        {
            byte[] b = ColabClient.MumbleNum.getBytes(n, false);
            Assert.Equal(b.Length, ColabClient.MumbleNum.getValue(b, 0, out ulong back));
            Assert.Equal(n, back);
        }
    }
}
