/*
 * Runs a Unity-side client session over a CollabSocket that exchanges MumbleProto messages:
 * Connect parses a "user:password@host:port" string and opens the socket. Update, called
 * repeatedly, then drives the handshake: one Version message, then Authenticate messages resent
 * about once a second until a CryptSetup arrives. After that it pings every five seconds and
 * dispatches one incoming packet per call. Incoming user, channel, sync, text and voice messages
 * update the lists held by the CollabClient passed to SetClient and raise its callbacks. The
 * Authenticating, Authenticated, InitialLoad and connected flags are shared across these methods
 * and record how far the session has progressed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using UnityEngine;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace ColabClient
{
    class CollabCx
    {
        /// <summary>
        /// Receives every callback and owns the Users and Channels lists; it must be set through
        /// SetClient before any packet is processed, since the handlers use it without a null
        /// check.
        /// </summary>
        CollabClient m_Client;
        /// <summary>
        /// Stays null until Connect creates it, and is set back to null if the connection attempt
        /// throws; Update checks for null before touching it.
        /// </summary>
        CollabSocket m_Socket;

        /// <summary>
        /// Packet type IDs sent with SendProto and returned by GetNextPacketType; Process
        /// dispatches on them, and any type without a case is skipped.
        /// </summary>
        public enum PacketType : short
        {
            Version = 0x0,
            UDPTunnel = 0x1,
            Authenticate = 0x2,
            Ping = 0x3,
            Reject = 0x4,
            ServerSync = 0x5,
            ChannelRemove = 0x6,
            ChannelState = 0x7,
            UserRemove = 0x8,
            UserState = 0x9,
            BanList = 0xA,
            TextMessage = 0xB,
            PermissionDenied = 0xC,
            ACL = 0xD,
            QueryUsers = 0xE,
            CryptSetup = 0xF,
            ContextActionModify = 0x10,
            ContextAction = 0x11,
            UserList = 0x12,
            VoiceTarget = 0x13,
            PermissionQuery = 0x14,
            CodecVersion = 0x15,
            UserStats = 0x16,
            RequestBlob = 0x17,
            ServerConfig = 0x18,
            SuggestConfig = 0x19,
            //Special Types
            Empty = 0x7FFF
        }

        /// <summary>
        /// Set once Handshake has sent the Version message, so Update stops repeating the handshake
        /// and starts counting down AuthDelay instead.
        /// </summary>
        bool Authenticating = false;
        /// <summary>
        /// Set by Process_Crypt; it ends the Authenticate retry loop in Update and turns on pings
        /// in Process.
        /// </summary>
        bool Authenticated = false;

        /// <summary>
        /// Becomes true only when a ServerSync arrives, not when the socket opens; a reject, a
        /// failed ping or Disconnect clears it.
        /// </summary>
        bool connected = false;

        /// <summary>
        /// Starts at DateTime.MinValue, so the first Process call after authentication pings at
        /// once.
        /// </summary>
        DateTime LastPing;
        int MySessionID = 0;

        int MyUserID = 0;
        int MyChannelID = 0;

        /// <summary>
        /// Seconds left before the next Authenticate is sent: 0.1 before the first attempt, reset
        /// to 1.0 after each one.
        /// </summary>
        float AuthDelay = 0.1f;

        /// <summary>
        /// True until the first ServerSync; while set, users and channels are added silently and
        /// announced in bulk by Process_Sync instead of one by one.
        /// </summary>
        bool InitialLoad = true;

        public void SetClient(CollabClient Cli)
        {
            m_Client = Cli;
        }

        public CollabCx()
        {
            
        }


        public String ClientName = "ARDI";

        public String Server = String.Empty;
        public String Username = String.Empty;
        public String Password = String.Empty;

        /// <summary>
        /// Resolves the host through DNS and uses the first address returned; an empty result
        /// becomes an ArgumentException, which Connect catches.
        /// </summary>
        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port)
        {
            var addresses = Dns.GetHostAddresses(hostName);
            if (addresses.Length == 0)
            {
                throw new ArgumentException(
                    "Unable to retrieve address from specified host name.",
                    "hostName"
                );
            }
            else
            {
                return new IPEndPoint(addresses[0], port);
            }
        }

        public bool Connected
        {
            get 
            {
                return connected;
            }
        }

        /// <summary>
        /// Does nothing until the socket exists and reports IsReady. Worked timing: the first ready
        /// call sends Version; AuthDelay then counts down from 0.1 by Time.deltaTime, so at 60
        /// frames per second Authenticate goes out about six calls later and is repeated about
        /// every second until Authenticated is set.
        /// </summary>
        public void Update()
        {
            // Parse network messages, if the communication channel has already been established
            if (m_Socket != null && m_Socket.IsReady)
            {
                // Authenticate the user
                if (!Authenticated)
                {
                    if (!Authenticating)
                    {
                        // Initialize the handshake
                        Handshake();
                    }
                    else
                    {
                        // Wait a fixed delay before authentication
                        if (AuthDelay <= 0)
                        {
                            AuthDelay = 1.0f;
                            Authenticate();
                        }
                        else
                        {
                            AuthDelay -= Time.deltaTime;
                        }
                    }
                }
                // Runs on every ready call, including during the handshake, so the server's
                // replies are read while authentication is still pending.
                Process();
            }
        }

        public int SessionID
        {
            get
            {
                return MySessionID;
            }
        }

        public int UserID
        {
            get
            {
                return MyUserID;
            }
        }

        public int ChannelID
        {
            get
            {
                return MyChannelID;
            }
        }

        /// <summary>
        /// Sends a ping to the server
        /// </summary>
        private void Ping()
        {
            // A failed send only clears connected, while an exception also closes the socket; in
            // both cases the ping is still counted as sent by Process.
            MumbleProto.Ping p = new MumbleProto.Ping();
            p.good = 0;

            try
            {
                if (!m_Socket.SendProto<MumbleProto.Ping>(PacketType.Ping, p))
                {
                    connected = false;
                }
            }
            catch
            {
                UnityEngine.Debug.Log("Unable To Send Ping. Connection Lost?");
                m_Socket.Close();
                connected = false;
            }
        }

        /// <summary>
        /// Pings the server and processes incoming packets
        /// </summary>
        private void Process()
        {
            // Pings at most once every five seconds of wall-clock time and only after
            // authentication.
            if ((Authenticated) &&
                (LastPing.AddSeconds(5.0) < DateTime.Now))
            {
                // Ping the server
                Ping();
                LastPing = DateTime.Now;
            }
            
            // Reads the response from the server
            if (!m_Socket.IsDataAvailable) return;
            // At most one packet is handled per call, so a backlog is drained over several Update
            // calls. The lock on LockTarget keeps the peek and the fetch of that packet together.
            lock (m_Socket.LockTarget)
            {
                
                PacketType RecType;

                // Peek for my messages to prevent it from failing
                try
                {
                    // If peeking the type throws, the call returns quietly and the packet is tried
                    // again on a later call.
                    RecType = m_Socket.GetNextPacketType();
                }
                catch
                {
                    return;
                }

                try
                {
                    // Each case fetches the payload into its own message object and hands it to
                    // the matching handler; unhandled types are consumed with SkipProto so the
                    // next read starts at the following packet.
                    switch (RecType)
                    {
                        case PacketType.Version:
                            MumbleProto.Version VRec = new MumbleProto.Version();
                            m_Socket.FetchProto<MumbleProto.Version>(out VRec);
                            Process_Version(VRec);
                            break;
                        case PacketType.Reject:
                            MumbleProto.Reject RRec = new MumbleProto.Reject();
                            m_Socket.FetchProto<MumbleProto.Reject>(out RRec);
                            Process_Reject(RRec);
                            break;
                        case PacketType.Authenticate:
                            MumbleProto.Authenticate ARec = new MumbleProto.Authenticate();
                            m_Socket.FetchProto<MumbleProto.Authenticate>(out ARec);
                            Process_Auth(ARec);
                            break;
                        case PacketType.CryptSetup:
                            MumbleProto.CryptSetup CRec = new MumbleProto.CryptSetup();
                            m_Socket.FetchProto<MumbleProto.CryptSetup>(out CRec);
                            Process_Crypt(CRec);
                            break;
                        case PacketType.ChannelState:
                            MumbleProto.ChannelState ChanRec = new MumbleProto.ChannelState();
                            m_Socket.FetchProto<MumbleProto.ChannelState>(out ChanRec);
                            Process_Channel(ChanRec);
                            break;
                        case PacketType.UserState:
                            MumbleProto.UserState UserRec = new MumbleProto.UserState();
                            m_Socket.FetchProto<MumbleProto.UserState>(out UserRec);
                            Process_User(UserRec);
                            break;
                        case PacketType.ChannelRemove:
                            MumbleProto.ChannelRemove RChan = new MumbleProto.ChannelRemove();
                            m_Socket.FetchProto<MumbleProto.ChannelRemove>(out RChan);
                            Process_ChannelRemove(RChan);
                            break;
                        case PacketType.UserRemove:
                            MumbleProto.UserRemove RUser = new MumbleProto.UserRemove();
                            m_Socket.FetchProto<MumbleProto.UserRemove>(out RUser);
                            Process_UserRemove(RUser);
                            break;
                        case PacketType.ServerSync:
                            MumbleProto.ServerSync RSync = new MumbleProto.ServerSync();
                            m_Socket.FetchProto<MumbleProto.ServerSync>(out RSync);
                            Process_Sync(RSync);
                            break;
                        case PacketType.TextMessage:
                            MumbleProto.TextMessage RMess = new MumbleProto.TextMessage();
                            m_Socket.FetchProto<MumbleProto.TextMessage>(out RMess);
                            Process_TextMessage(RMess);
                            break;
                        case PacketType.UDPTunnel:
                            MumbleProto.UDPTunnel UDPT = new MumbleProto.UDPTunnel();
                            m_Socket.FetchProto<MumbleProto.UDPTunnel>(out UDPT);
                            ProcessVoiceData(UDPT);
                            break;
                        default:
                            m_Socket.SkipProto();
                            break;

                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("Exception While Processing Response - " + ex.Message + " / " + ex.StackTrace);
                    return;
                }
            }
        }

        private void Process_Version(MumbleProto.Version Ver)
        {
        }

        /// <summary>
        /// Only reacts when bit 0x40 of the first packet byte is set; other headers are ignored. An
        /// empty packet throws on the index and is logged by Process.
        /// </summary>
        private void ProcessVoiceData(MumbleProto.UDPTunnel Tunnel)
        {
            byte Header = Tunnel.packet[0];

            if ((Header & (byte)0x40) != 0)
            {
                UnityEngine.Debug.Log("Incoming SPEEX data...");
                // Speex Data
                ulong Seq = 0;
                // The sequence field starts at offset 1, and the value returned by getValue is
                // added to 1 to give pos, the index handed to NewSpeexData as the start of the
                // voice data after the header.
                int pos = 1 + MumbleNum.getValue(Tunnel.packet, 1, out Seq);
                UnityEngine.Debug.Log("Sequence: " + Seq);
                m_Client.NewSpeexData(Tunnel.packet, pos, Seq);
            }
        }

        /// <summary>
        /// Appends the server's reason when one is given, then closes the socket, so Update stops
        /// running until Connect is called again.
        /// </summary>
        private void Process_Reject(MumbleProto.Reject Rej)
        {
            string Reason = "User Rejected";
            if (Rej.reasonSpecified)
            {
                Reason = Reason + " - " + Rej.reason;
            }

            System.Console.WriteLine(Reason);
            m_Socket.Close();
            connected = false;
        }


        private void Process_Auth(MumbleProto.Authenticate Auth)
        {
        }

        /// <summary>
        /// A CryptSetup from the server ends the handshake: the client answers with an 8-byte nonce
        /// from the cryptographic RNG and then marks itself authenticated.
        /// </summary>
        private void Process_Crypt(MumbleProto.CryptSetup C)
        {
            UnityEngine.Debug.Log("Authentication Packet Received!!!!!-----");

            MumbleProto.CryptSetup MumbSetup = new MumbleProto.CryptSetup();
            byte[] ClientNonce = new byte[8];
            using (RNGCryptoServiceProvider Rng = new RNGCryptoServiceProvider())
            {
                Rng.GetBytes(ClientNonce);
            }
            MumbSetup.client_nonce = ClientNonce;

            if (!m_Socket.SendProto<MumbleProto.CryptSetup>(PacketType.CryptSetup, MumbSetup))
            {
                //Connection Dropped
                Disconnect();
            }

            // Set even when the send failed and Disconnect ran, so the retry loop in Update stops
            // either way.
            Authenticated = true;
        }

        /// <summary>
        /// Keeps the previous session ID when the message carries none, then reports the connection
        /// to the client.
        /// </summary>
        private void Process_Sync(MumbleProto.ServerSync Sync)
        {
            if (Sync.sessionSpecified)
            {
                MySessionID = (int)Sync.session;
            }

            m_Client.Connected(MySessionID);
            connected = true;

            // The first sync announces everything collected so far through one UsersChanged and
            // one ChannelsChanged call; exceptions from those callbacks are swallowed so the flag
            // is still cleared.
            if (InitialLoad)
            {
                try
                {
                    m_Client.UsersChanged();
                    m_Client.ChannelsChanged();
                }
                catch
                {

                }
            }

            // From here on, user and channel changes are reported individually through UserAdded,
            // ChannelAdded, UserRemoved and ChannelRemoved.
            InitialLoad = false;

            UnityEngine.Debug.LogWarning("Server Sync Arrived!");
        }


        /// <summary>
        /// Requests a temporary channel with parent 0. The local Channels list only changes when
        /// the server answers with a ChannelState.
        /// </summary>
        public void AddRoom(String Name)
        {
            MumbleProto.ChannelState NChan = new MumbleProto.ChannelState();
            NChan.description = string.Empty;
            NChan.name = Name;
            NChan.parent = 0;
            NChan.temporary = true;

            if (!m_Socket.SendProto<MumbleProto.ChannelState>(PacketType.ChannelState, NChan))
            {
                //Connection Dropped
                Disconnect();
            }
        }

        /// <summary>
        /// Handles a user message in three steps: record our own actor ID by name, update an
        /// existing user matched by user_id, or else append a new user.
        /// </summary>
        private void Process_User(MumbleProto.UserState U)
        {
            if (U.nameSpecified)
            {
                // The name check does not depend on CliUser, so MyUserID is updated only when the
                // Users list already has at least one entry.
                foreach (CollabClient.User CliUser in m_Client.Users)
                {
                    if ((U.name == Username) && (U.actorSpecified))
                    {
                        //Current Connected User
                        //Update Our ID
                        MyUserID = (int)U.actor;
                    }
                }
            }

            // Existing users are matched on user_id, not session. For example, a message with
            // user_id 7 and channel_id 3 sets that user's ChannelID to 3, while one without
            // channel_id resets it to 0.
            if (U.actorSpecified || U.user_id != 0)
            {
                foreach (CollabClient.User CliUser in m_Client.Users)
                {
                    if (CliUser.UserID == U.user_id)
                    {
                        //User Exists - Update Channel Status and Pass to Event
                        if (U.channel_idSpecified)
                        {
                            CliUser.ChannelID = (int)U.channel_id;
                        }
                        else
                        {
                            CliUser.ChannelID = 0;
                        }

                        m_Client.UserStateChanged(CliUser);

                        if ((U.session == MySessionID) && (U.channel_idSpecified))
                        {
                            //Update the channel ID
                            MyChannelID = (int)U.channel_id;
                        }

                        // Returning here keeps an updated user from also being added as new below.
                        return;
                    }
                           
                }
            }

            if (U.sessionSpecified)
            {
                if ((U.session == MySessionID) && (U.channel_idSpecified))
                {
                    MyChannelID = (int)U.channel_id;
                }
            }


            //  If We Reach Here - New User, Add To List and Pass Up To Application
            CollabClient.User User = new CollabClient.User((int)U.session, U.name, (int)U.channel_id, (int)U.user_id);

            m_Client.Users.Add(User);
            if (!InitialLoad)
            {
                m_Client.UserAdded(User);
            }
        }

        /// <summary>
        /// Channels are keyed by ID, so a repeated ChannelState for a known ID is dropped and name
        /// or parent changes are not applied.
        /// </summary>
        private void Process_Channel(MumbleProto.ChannelState C)
        {
            //Ignore It If It Exists Already
            foreach (CollabClient.Channel Chan in m_Client.Channels)
            {
                if (Chan.ID == C.channel_id)
                    return;
            }

            CollabClient.Channel Channel = new CollabClient.Channel((int)C.channel_id, C.name, (int)C.parent);

            m_Client.Channels.Add(Channel);
            // The first channel stored becomes RootChannel, whatever its ID or parent.
            if (m_Client.RootChannel == null)
            {
                m_Client.RootChannel = Channel;
            }
            if (!InitialLoad)
            {
                m_Client.ChannelAdded(Channel);
            }
        }

        /// <summary>
        /// Matches the removal's actor against each user's UserID; a message without an actor
        /// removes nothing.
        /// </summary>
        private void Process_UserRemove(MumbleProto.UserRemove U)
        {
            if (U.actorSpecified)
            {
                foreach (CollabClient.User CliUser in m_Client.Users)
                {
                    if (CliUser.UserID == U.actor)
                    {
                        m_Client.Users.Remove(CliUser);
                        if (!InitialLoad)
                        {
                            m_Client.UserRemoved(CliUser);
                        }
                        // Returning straight after Remove means the foreach never advances over
                        // the modified list.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first channel whose ID matches, again returning at once after changing the
        /// list.
        /// </summary>
        private void Process_ChannelRemove(MumbleProto.ChannelRemove C)
        {
            foreach (CollabClient.Channel Chan in m_Client.Channels)
            {
                if (Chan.ID == C.channel_id)
                {
                    m_Client.Channels.Remove(Chan);
                    if (!InitialLoad)
                    {
                        m_Client.ChannelRemoved(Chan);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// A message that names target users in tree_id is treated as private, which is how
        /// SendTextMessageToUser addresses its messages.
        /// </summary>
        private void Process_TextMessage(MumbleProto.TextMessage M)
        {
            bool privateMessage = false;
            if (M.tree_id.Count > 0)
            {
                privateMessage = true;
            }

            m_Client.NewTextMessage(M.message, M.actor, privateMessage);
        }

        public void StartSpeaking()
        {
        }
        /// <summary>
        /// Wraps the caller's bytes unchanged in a UDPTunnel message; whether the send succeeded is
        /// not checked.
        /// </summary>
        public void SendAudio(byte[] buf)
        {
            MumbleProto.UDPTunnel Tunnel = new MumbleProto.UDPTunnel();
            Tunnel.packet = buf;
            m_Socket.SendProto<MumbleProto.UDPTunnel>(PacketType.UDPTunnel, Tunnel);
        }

        /// <summary>
        /// Sets Authenticating before sending, so a failed send leads to Disconnect but is not
        /// retried by Update.
        /// </summary>
        private void Handshake()
        {
            Authenticating = true;

            MumbleProto.Version MumbVer = new MumbleProto.Version();
            MumbVer.release = "ARDI-VE";
            MumbVer.version = 66048; //0x00010200;
            MumbVer.os = Environment.OSVersion.ToString();
            MumbVer.os_version = Environment.OSVersion.VersionString;

            if (!m_Socket.SendProto<MumbleProto.Version>(PacketType.Version, MumbVer))
            {
                //Connection Dropped
                Disconnect();
            }
        }

        /// <summary>
        /// Each call builds a new message from the current Username and Password fields; Update
        /// resends it until a CryptSetup arrives.
        /// </summary>
        private void Authenticate()
        {
            //Construct Authentication Packet
            MumbleProto.Authenticate MumbAuth = new MumbleProto.Authenticate();
            MumbAuth.username = Username;
            MumbAuth.password = Password;
            MumbAuth.opus = true;
            MumbAuth.celt_versions.Add (-2147483637);

            m_Socket.SendProto<MumbleProto.Authenticate>(PacketType.Authenticate, MumbAuth);
        }

        /// <summary>
        /// An empty ServerName reuses the stored Server, and a non-empty Username replaces both
        /// stored credentials, although credentials inside the server string take precedence.
        /// </summary>
        public bool Connect(String ServerName = "", String Username = "", String Password = "")
        {

            if (ServerName == String.Empty)
            {
                //Use Existing Server From Previous Connection Attempt
                ServerName = Server;
            }

            Server = ServerName;
            if (Username != String.Empty)
            {
                this.Username = Username;
                this.Password = Password;
            }

            if (Server == String.Empty)
            {
                return false;
            }

            // Used when the server string has no ":port" part.
            int Port = 450;

            // GET SERVER NAME AND PORT

            String N_ServerName = Server;


            // Logs only the text after the last '@', so embedded credentials are left out; with no
            // '@', LastIndexOf gives -1 and the whole string is logged.
            UnityEngine.Debug.Log("Connecting to Server: " + N_ServerName.Substring(N_ServerName.LastIndexOf('@') + 1));

            //First Parse User Information
            String[] SplitN_Server = N_ServerName.Split('@');

            // Worked example: "name:pw@host:1234" sets Username to "name" and Password to "pw",
            // and leaves Server as "host:1234" for the port parsing below. Without a ':' in the
            // login part, Password becomes empty.
            if (SplitN_Server.Length > 1)
            {
                //Found Login Information
                Server = SplitN_Server[1];

                //Also Get Login
                SplitN_Server = SplitN_Server[0].Split(':');
                this.Username = SplitN_Server[0];
                this.Password = SplitN_Server.Length > 1 ? SplitN_Server[1] : String.Empty;
            }

            //Now ParsePort

            SplitN_Server = Server.Split(':');

            // "host:1234" gives Server "host" and Port 1234. int.Parse runs outside the try below,
            // so a port it cannot parse throws out of Connect.
            if (SplitN_Server.Length > 1)
            {
                //Port Specified
                Port = int.Parse(SplitN_Server[1]);
                // Server keeps only the host, so a later Connect with an empty ServerName
                // reconnects to this host on port 450 with the stored credentials.
                Server = SplitN_Server[0];
            }


            UnityEngine.Debug.Log("Server: " + Server + " Port: " + Port);

            // A new socket replaces any earlier one, and the handshake flags are not reset here.
            m_Socket = new CollabSocket();
            try
            {
                m_Socket.Connect(GetIPEndPointFromHostName(Server, Port), Server);
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("FAILED TO OPEN SOCKET: " + ex.Message);
                m_Socket = null;
                return false;
            }

            // True means only that the socket was opened; Connected stays false until the server's
            // ServerSync is processed.
            return true;
        }

        /// <summary>
        /// Safe to call before Connect. It leaves m_Socket and the authentication flags as they
        /// are.
        /// </summary>
        public void Disconnect()
        {
            if (m_Socket != null)
            {
                m_Socket.Close();
            }
            connected = false;
        }

        /// <summary>
        /// Asks the server to move us to channel ID, sending the stored actor and session IDs;
        /// MyChannelID changes only when the server echoes a UserState.
        /// </summary>
        public void MoveUser(int ID)
        {
            MumbleProto.UserState U = new MumbleProto.UserState();
            U.actor = (uint)MyUserID;
            U.session = (uint)MySessionID;
            U.channel_id = (uint)ID;

            m_Socket.SendProto<MumbleProto.UserState>(PacketType.UserState, U);
        }

        /// <summary>
        /// Addresses the message through channel_id, so Process_TextMessage on the receiving side
        /// does not treat it as private.
        /// </summary>
        public void SendTextMessageToChannel(string Msg, int FromSession, int Channel)
        {
            MumbleProto.TextMessage M = new MumbleProto.TextMessage();
            M.actor = (uint)FromSession;
            M.channel_id.Add((uint)Channel);
            M.message = Msg;

            m_Socket.SendProto<MumbleProto.TextMessage>(PacketType.TextMessage, M);
        }

        /// <summary>
        /// Puts the target in tree_id, which is the field Process_TextMessage uses to mark a
        /// message as private.
        /// </summary>
        public void SendTextMessageToUser(string Msg, int FromSession, int User)
        {
            MumbleProto.TextMessage M = new MumbleProto.TextMessage();
            M.actor = (uint)FromSession;
            M.tree_id.Add((uint)User);
            M.message = Msg;

            m_Socket.SendProto<MumbleProto.TextMessage>(PacketType.TextMessage, M);
        }
    }
}
