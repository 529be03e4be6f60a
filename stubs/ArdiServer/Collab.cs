// The replacement ARDI server's collaboration service: Mumble-framed protobuf messages over plain TCP
// (a 2-byte type and a 4-byte length, big-endian, then the message) for channels, users and text messages,
// a UDP voice relay, and each user's saved settings. A user's session number is also its user id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using MumbleProto;
using ProtoBuf;

namespace ArdiServer
{
    public class Collab : IDisposable
    {
        enum Type : short { Version = 0, UDPTunnel = 1, Authenticate = 2, Ping = 3, ServerSync = 5, ChannelState = 7, UserRemove = 8, UserState = 9, TextMessage = 11, CryptSetup = 15 }

        class Member
        {
            public uint Session;
            public string Name;
            public uint Channel;
            public Stream Stream;
            public IPEndPoint Voice;
        }

        readonly object gate = new object();
        readonly List<Member> members = new List<Member>();
        readonly List<ChannelState> channels = new List<ChannelState>();
        readonly Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();
        TcpListener tcp;
        UdpClient udp;
        uint nextSession = 1;

        public Collab(Site site)
        {
            channels.Add(new ChannelState { channel_id = 0, name = "Root" });
            foreach (XmlElement c in site.All("collab/channel"))
                channels.Add(new ChannelState { channel_id = uint.Parse(c.GetAttribute("id")), name = c.GetAttribute("name") });
        }

        public void Start(int port, int voicePort)
        {
            tcp = new TcpListener(IPAddress.Loopback, port);
            tcp.Start();
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, voicePort));
            Task.Run(Accept);
            Task.Run(Relay);
        }

        public void Dispose()
        {
            tcp?.Stop();
            udp?.Close();
            lock (gate) foreach (Member m in members) m.Stream.Close();
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient c;
                try { c = await tcp.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        static void Send<T>(Member to, Type type, T message)
        {
            MemoryStream body = new MemoryStream();
            Serializer.Serialize(body, message);
            byte[] frame = new byte[6 + body.Length];
            frame[0] = (byte)((short)type >> 8); frame[1] = (byte)type;
            int length = (int)body.Length;
            for (int i = 0; i < 4; i++) frame[2 + i] = (byte)(length >> (24 - 8 * i));
            body.ToArray().CopyTo(frame, 6);
            try { lock (to.Stream) to.Stream.Write(frame, 0, frame.Length); }
            catch (Exception) { }
        }

        void ToAll<T>(Type type, T message, Func<Member, bool> which = null)
        {
            foreach (Member m in members.Where(m => m.Name != null && (which == null || which(m))).ToList()) Send(m, type, message);
        }

        static UserState StateOf(Member m, uint actor)
        {
            return new UserState { session = m.Session, actor = actor, user_id = m.Session, name = m.Name, channel_id = m.Channel };
        }

        void Serve(TcpClient c)
        {
            Member me = new Member { Stream = c.GetStream() };
            lock (gate) { me.Session = nextSession++; members.Add(me); }
            BinaryReader r = new BinaryReader(me.Stream);
            try
            {
                while (true)
                {
                    Type type = (Type)IPAddress.NetworkToHostOrder(r.ReadInt16());
                    byte[] body = r.ReadBytes(IPAddress.NetworkToHostOrder(r.ReadInt32()));
                    lock (gate) Handle(me, type, new MemoryStream(body));
                }
            }
            catch (Exception) { }
            lock (gate)
            {
                members.Remove(me);
                if (me.Name != null) ToAll(Type.UserRemove, new UserRemove { session = me.Session, actor = me.Session });
            }
            c.Close();
        }

        void Handle(Member me, Type type, MemoryStream body)
        {
            switch (type)
            {
                // This stub reads only the username: password, tokens and certificate are not
                // checked and no Version is sent. A Mumble server sends its Version on connect and
                // can refuse the login.
                case Type.Authenticate:
                    if (me.Name != null) return;
                    Send(me, Type.CryptSetup, new CryptSetup { client_nonce = new byte[8] });
                    foreach (ChannelState ch in channels) Send(me, Type.ChannelState, ch);
                    foreach (Member m in members.Where(m => m.Name != null)) Send(me, Type.UserState, StateOf(m, m.Session));
                    me.Name = Serializer.Deserialize<Authenticate>(body).username;
                    ToAll(Type.UserState, StateOf(me, me.Session));
                    Send(me, Type.ServerSync, new ServerSync { session = me.Session });
                    break;
                case Type.Ping:
                    Send(me, Type.Ping, new Ping());
                    break;
                // Every ChannelState from a client creates a channel here, numbered one above the
                // highest id, even when it names an existing channel_id. A Mumble server edits
                // that channel instead and checks the sender's permissions.
                case Type.ChannelState:
                    ChannelState created = Serializer.Deserialize<ChannelState>(body);
                    created.channel_id = channels.Max(ch => ch.channel_id) + 1;
                    channels.Add(created);
                    ToAll(Type.ChannelState, created);
                    break;
                // Any client may move any user here, while a Mumble server checks the move
                // permission first.
                case Type.UserState:
                    UserState move = Serializer.Deserialize<UserState>(body);
                    Member who = move.sessionSpecified ? members.FirstOrDefault(m => m.Session == move.session) ?? me : me;
                    if (channels.Any(ch => ch.channel_id == move.channel_id)) who.Channel = move.channel_id;
                    ToAll(Type.UserState, StateOf(who, me.Session));
                    break;
                case Type.TextMessage:
                    TextMessage said = Serializer.Deserialize<TextMessage>(body);
                    TextMessage heard = new TextMessage { actor = me.Session, message = said.message };
                    heard.tree_id.AddRange(said.tree_id);
                    heard.channel_id.AddRange(said.channel_id);
                    ToAll(Type.TextMessage, heard, m => m == me || (said.tree_id.Count > 0 ? said.tree_id.Contains(m.Session) : said.channel_id.Contains(m.Channel)));
                    break;
            }
        }

        // Voice: a ping (0x20) names the sender's session and is answered; a voice packet (type, session, Speex)
        // goes to the others in the speaker's channel, and back to the speaker when its type asks for echo (1).
        async Task Relay()
        {
            // Datagrams are relayed unencrypted here, whereas a Mumble server encrypts voice with
            // the OCB-AES128 keys it sets up through CryptSetup.
            while (true)
            {
                UdpReceiveResult got;
                try { got = await udp.ReceiveAsync(); }
                catch (Exception) { return; }
                byte[] p = got.Buffer;
                if (p.Length < 5) continue;
                uint session = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p, 1));
                List<IPEndPoint> to = new List<IPEndPoint>();
                lock (gate)
                {
                    Member speaker = members.FirstOrDefault(m => m.Session == session);
                    if (speaker == null) continue;
                    speaker.Voice = got.RemoteEndPoint;
                    if (p[0] == 0x20) to.Add(got.RemoteEndPoint);
                    else to.AddRange(members.Where(m => m.Voice != null && m.Channel == speaker.Channel && (m != speaker || p[0] == 0x01)).Select(m => m.Voice));
                }
                foreach (IPEndPoint e in to)
                    try { udp.Send(p, p.Length, e); } catch (Exception) { }
            }
        }

        public string GetSettings(string user)
        {
            StringBuilder b = new StringBuilder("<settings>");
            lock (settings)
                if (user != null && settings.TryGetValue(user, out Dictionary<string, string> kept))
                    foreach (KeyValuePair<string, string> kv in kept) b.Append('<').Append(kv.Key).Append('>').Append(SecurityElement.Escape(kv.Value)).Append("</").Append(kv.Key).Append('>');
            return b.Append("</settings>").ToString();
        }

        public void SetSettings(Dictionary<string, string> form)
        {
            if (!form.TryGetValue("user", out string user)) return;
            lock (settings)
            {
                if (!settings.ContainsKey(user)) settings[user] = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> kv in form.Where(kv => kv.Key.StartsWith("set_") && XmlConvert.EncodeLocalName(kv.Key.Substring(4)) == kv.Key.Substring(4)))
                    settings[user][kv.Key.Substring(4)] = kv.Value;
            }
        }
    }
}
