/*
 * Wraps a CollabCx connection for text chat and user and channel lists, and adds a UDP voice link
 * that uses Speex encoding. Connect sets credentials on the connection and, on success, builds a
 * VoiceChatConnection for the same host; the voice link starts only when Connected is later called
 * with a session ID. Virtual hooks let a subclass react to roster, channel, text and
 * incoming-voice events. VoiceChatConnection encodes outgoing samples in whole Speex frames,
 * carries leftover samples into the next send, and puts a type byte and big-endian session ID in
 * front of each datagram. Two background threads share the Speakers table: one pings and drops
 * silent speakers, the other decodes incoming packets into per-speaker jitter buffers.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;
using System.Text;
using System.Collections.Generic;

using NSpeex;


namespace ColabClient
{
    class CollabClient
    {

        /// <summary>
        /// Roster entry. ID is matched against the connection's session ID to find the local user,
        /// and ChannelID is the channel that channel text goes to.
        /// </summary>
        public class User
        {
            public string Name;
            public int ID;
            public int ChannelID;
            public int UserID;
            public User(int id, string Nm, int Chan = 0, int UID = 0)
            {
                Name = Nm;
                ID = id;
                ChannelID = Chan;
                UserID = UID;
            }
        }

        public class Channel
        {
            public string Name;
            public int ID;
            public int Parent;
            /// <summary>
            /// Parent holds the ID of the containing channel and defaults to 0.
            /// </summary>
            public Channel(int id, string Nm, int Par = 0)
            {
                Name = Nm;
                ID = id;
                Parent = Par;
            }
        }

        /// <summary>
        /// The properties return these lists themselves, not copies, so callers see and share the
        /// same instances.
        /// </summary>
        protected List<User> m_Users = new List<User>();
        public List<User> Users { get { return m_Users; } }

        protected List<Channel> m_Channels = new List<Channel>();
        public List<Channel> Channels { get { return m_Channels; } }

        public Channel RootChannel;

        public int SessionID;

        CollabCx m_Connection;
        /// <summary>
        /// Reads through to m_Connection, which exists only after the first Connect call.
        /// </summary>
        public int ChannelID { get { return m_Connection.ChannelID; } }

        public VoiceChatConnection VCC;

        /// <summary>
        /// The move is requested only when ID matches a known channel, so an unknown ID does
        /// nothing. A duplicate channel ID would request the move once per match.
        /// </summary>
        public void MoveToChannel(int ID)
        {
            foreach(Channel C in Channels)
            {
                if(C.ID == ID)
                {
                    m_Connection.MoveUser(ID);
                }
            }
        }

        public void AddRoom(string Name)
        {
            m_Connection.AddRoom(Name);
        }

        /// <summary>
        /// Looks up the local user by session ID to get its current channel and sends the text
        /// there. If the local user is not in Users yet, nothing is sent.
        /// </summary>
        public void SendTextMessage(string S)
        {
            int ID = m_Connection.SessionID;
            foreach(User U in Users) {
                if(U.ID == ID)
                {
                    m_Connection.SendTextMessageToChannel(S, U.ID, U.ChannelID);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as SendTextMessage: the local user's ID is the sender and ID is the
        /// recipient.
        /// </summary>
        public void SendTextMessageToUser(string S, int ID)
        {
            int MyID = m_Connection.SessionID;
            foreach (User U in Users)
            {
                if (U.ID == MyID)
                {
                    m_Connection.SendTextMessageToUser(S, U.ID, ID);
                }
            }
        }

        /// <summary>
        /// Empty virtual hooks that a subclass overrides to react to roster, channel and text
        /// events; the base class does nothing with them.
        /// </summary>
        public virtual void ChannelsChanged() { } 
        public virtual void UsersChanged() { }

        public virtual void UserStateChanged(User U) { }
        public virtual void UserAdded(User U) { }
        public virtual void ChannelAdded(Channel C) { }
        public virtual void ChannelRemoved(Channel C) { }
        public virtual void UserRemoved(User U) { }

        public virtual void NewTextMessage(string Msg, uint From, bool IsPrivate) { }

        /// <summary>
        /// Decode state for one remote speaker, created on the first packet from a session ID and
        /// kept in VoiceChatConnection.Speakers. LastNewData holds the tick offset from BaseTime of
        /// that speaker's latest packet.
        /// </summary>
        public class IncomingVoice
        {
            public User UserSpeaking;
            public int SpeakerID;
            public long LastNewData;
            public NSpeex.SpeexJitterBuffer Buffer;
            public NSpeex.SpeexDecoder Decoder;

			public IncomingVoice()
            {
            }

            /// <summary>
            /// These hooks run on background threads. StartSpeaking fires when a speaker is first
            /// seen, NewVoiceData after each packet is buffered, and StopSpeaking when the speaker
            /// is dropped for silence.
            /// </summary>
            public virtual void NewVoiceData()
            {

            }

            public virtual void StartSpeaking()
            {
            }

            public virtual void StopSpeaking()
            {
            }

            /// <summary>
            /// Fills an array sized to two decoder frames from the jitter buffer and returns it.
            /// </summary>
            public short[] GetFrameData(int Amount)
            {
                short[] TData = new short[Decoder.FrameSize * 2];
                Buffer.Get(TData);
                return TData;
            }

            /// <summary>
            /// Reads three frames of samples and copies all of them as bytes in machine byte order.
            /// With a 160-sample frame that is 480 shorts, or 960 bytes.
            /// </summary>
            public byte[] GetFrameBytes(int Amount)
            {
                short[] TData = new short[Decoder.FrameSize * 3];
                Buffer.Get(TData);
                byte[] ByteSig = new byte[Decoder.FrameSize * 6];
                System.Buffer.BlockCopy(TData, 0, ByteSig, 0, Decoder.FrameSize * 6);
                return ByteSig;
            }
        }

        /// <summary>
        /// Factory a subclass overrides to return its own IncomingVoice type. The listener sets
        /// SpeakerID, Decoder and Buffer on the result afterward.
        /// </summary>
        public virtual IncomingVoice CreateIVoice()
        {
			return new IncomingVoice();
        }

        /// <summary>
        /// SessionID is stored before voice starts, because every ping and voice packet embeds it.
        /// VCC exists only after a successful Connect.
        /// </summary>
        public virtual void Connected(int Sess)
        {
            SessionID = Sess;
            if (VCC != null)
                VCC.Connect();
        }

        public virtual void NewSpeexData(byte[] buffer, int offset, ulong Sequence) { }

        public bool IsConnected { get { return (m_Connection != null) ? m_Connection.Connected : false; } }

        /// <summary>
        /// Reuses one connection object and disconnects it first if it is still live. Credentials
        /// are set through properties, and empty strings go to its Connect. On success a new voice
        /// connection is built but not started. The host is cut at the first colon, so "host:port"
        /// gives "host", and the voice port is set to 1229 every time.
        /// </summary>
        public bool Connect(string server, string username, string password)
        {
            if (m_Connection == null)
            {
                m_Connection = new CollabCx();
            } else if(m_Connection.Connected)
            {
                m_Connection.Disconnect();
            }

            m_Connection.Username = username;
            m_Connection.Password = password;
            m_Connection.Server = server;

            m_Connection.SetClient(this);
            bool Conn = m_Connection.Connect("","","");

            if(Conn)
            {
                VCC = new VoiceChatConnection(this);
                VCC.Host = server;
                string[] SPort = VCC.Host.Split(':');
                if(SPort.Length > 1)
                {
                    VCC.Host = SPort[0];
                }
                VCC.Port = 1229;
            }

            return Conn;
        }

        public void Disconnect() {
            if(m_Connection != null) {
                m_Connection.Disconnect();
            }
        }

        /// <summary>
        /// Pumps the connection, and does nothing before the first Connect.
        /// </summary>
        public void Update() {
            if (m_Connection != null)
            {
                m_Connection.Update();
            }
        }

        /// <summary>
        /// Stops only the voice link; the text connection is left as it is.
        /// </summary>
        void Close()
        {
            if(VCC != null)
            {
                VCC.Disconnect();
            }
        }

        /// <summary>
        /// Goes through m_Connection, not through the UDP voice link.
        /// </summary>
        public void SendAudio(byte[] buf)
        {
            m_Connection.SendAudio(buf);
        }

        public class VoiceChatConnection
        {
            public string Host = "localhost";
            public Int16 Port = 1229;

            /// <summary>
            /// Keyed by remote session ID. It is locked because both the listener and keep-alive
            /// threads change it.
            /// </summary>
            Dictionary<int, IncomingVoice> Speakers = new Dictionary<int, IncomingVoice>();

            SpeexEncoder Encoder;
            CollabClient Collab;
            /// <summary>
            /// Mode keeps its default enum value and is shared by the encoder and every decoder.
            /// </summary>
            BandMode Mode;
            /// <summary>
            /// With EchoMode set, outgoing voice uses type byte 0x01 instead of 0x00.
            /// </summary>
            bool EchoMode = true;

            UdpClient Cli;
            System.Threading.Thread Monitor;
            System.Threading.Thread Listener;
            IPEndPoint ServerPoint;

            long pingid;

            /// <summary>
            /// Samples left after the last whole frame of a send, which are placed in front of the
            /// next send. RemainderSize counts them and stays below FrameSize.
            /// </summary>
            short[] Remainder;
            int RemainderSize;

            long BaseTime;

            public VoiceChatConnection()
            {
                Encoder = new SpeexEncoder(Mode);
                Encoder.Quality = 7;
            }

            public VoiceChatConnection(CollabClient C)
            {
                Collab = C;
                Encoder = new SpeexEncoder(Mode);
                Encoder.Quality = 7;
            }

            /// <summary>
            /// Resolves Host and takes its first address, then binds to any free local port. It
            /// pings once so the server learns this endpoint, then starts the keep-alive and
            /// listener threads as background threads.
            /// </summary>
            public void Connect()
            {
                ServerPoint = new IPEndPoint(Dns.GetHostAddresses(Host)[0], Port);
                Cli = new UdpClient();
                Cli.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                Debug.Log("Connected To UDP Voice Server");
                SendPing();
                Monitor = new System.Threading.Thread(KeepPortAlive) { IsBackground = true };
                Listener = new System.Threading.Thread(KeepListening) { IsBackground = true };
                Monitor.Start();
                Listener.Start();

                BaseTime = DateTime.Now.Ticks;
            }

            public int SampleRate { get { return Encoder.SampleRate; } }
            /// <summary>
            /// Frames per second, for example 8000 Hz with 160-sample frames gives 50.
            /// </summary>
            public int IdealBuffer { get { return Encoder.SampleRate / Encoder.FrameSize; } }

            /// <summary>
            /// Nulling the thread fields is the stop signal both loops check. Closing the socket
            /// makes a blocked Receive throw, so the listener exits. Errors from Close are ignored.
            /// </summary>
            public void Disconnect()
            {
                Monitor = null;
                Listener = null;
                try
                {
                    Cli.Close();

                }
                catch (Exception) { }
            }

            /// <summary>
            /// Five-byte packet: type 0x20, then the session ID in network byte order, the same
            /// header layout as voice packets.
            /// </summary>
            public void SendPing()
            {
                byte[] Ping = new byte[5];
                Ping[0] = 0x20;
                int P = IPAddress.HostToNetworkOrder(Collab.SessionID);
                BitConverter.GetBytes(P).CopyTo(Ping, 1);
                Cli.Send(Ping, Ping.Length, ServerPoint);
            }

            /// <summary>
            /// Scales floats in the -1 to 1 range to 16-bit samples, so 0.5 becomes 16383. Values
            /// beyond ±1 fall outside the short range.
            /// </summary>
            public void SendVoiceData(float[] voicepacket)
            {
                short[] ShortPacket = new short[voicepacket.Length];
                for (int i = 0; i < voicepacket.Length; i++)
                {
                    ShortPacket[i] = (short)(voicepacket[i] * 32767.0f);
                }

                SendVoiceData(ref ShortPacket);
            }

            /// <summary>
            /// Puts leftover samples in front, encodes only whole frames, sends them as one
            /// datagram and saves the tail. Example: with FrameSize 160, 20 left over and 400 new
            /// samples give 420, so 2 frames (320 samples) are encoded and 100 are saved. Because
            /// voicepacket is ref, the caller's array is replaced by the merged one.
            /// </summary>
            public void SendVoiceData(ref short[] voicepacket)
            {
                int Start = 0;
                int Step = 0;

                // On the first call this only allocates; RemainderSize is still 0, so nothing is
                // put in front.
                if (Remainder == null)
                {
                    Remainder = new short[Encoder.FrameSize];
                }
                else
                {
                    if (RemainderSize != 0)
                    {
                        short[] VTwo = new short[RemainderSize + voicepacket.Length];
                        System.Buffer.BlockCopy(Remainder, 0, VTwo, 0, RemainderSize * sizeof(short));
                        System.Buffer.BlockCopy(voicepacket, 0, VTwo, RemainderSize * sizeof(short), voicepacket.Length * sizeof(short));
                        voicepacket = VTwo;
                    }
                }

                int TotalFrames = voicepacket.Length / Encoder.FrameSize;
                int TotalData = TotalFrames * Encoder.FrameSize;
                // Two bytes per input sample bounds the encoded size.
                byte[] DestBytes = new byte[TotalData * 2];
				int size = Encoder.Encode(voicepacket, Start, TotalFrames * Encoder.FrameSize, DestBytes, Step, DestBytes.Length);
                byte[] Voice = new byte[size + 5];
                Voice[0] = 0x00; //Message Type 0
                if (EchoMode)
                {
                    Voice[0] = 0x01;
                }
                int P = IPAddress.HostToNetworkOrder(Collab.SessionID);
                BitConverter.GetBytes(P).CopyTo(Voice, 1);
                // Step is 0, so exactly size encoded bytes follow the 5-byte header.
                System.Buffer.BlockCopy(DestBytes, 0, Voice, 5, size + Step);
                Cli.Send(Voice, Voice.Length, ServerPoint);

                // Start is the first sample that was not encoded.
                Start = TotalFrames * Encoder.FrameSize;
                RemainderSize = voicepacket.Length - Start;
                System.Buffer.BlockCopy(voicepacket, Start * sizeof(short), Remainder, 0, RemainderSize * sizeof(short));
            }

            /// <summary>
            /// Reads byte pairs as 16-bit samples in machine byte order; an odd trailing byte is
            /// dropped.
            /// </summary>
            public void SendVoiceData(ref byte[] voicepacket)
            {
                short[] DataPacket = new short[voicepacket.Length / 2];
                for (int i = 0; i < voicepacket.Length / 2; i++)
                {
                    DataPacket[i] = BitConverter.ToInt16(voicepacket, (i * 2));
                }
                SendVoiceData(ref DataPacket);
            }    

            /// <summary>
            /// Every five seconds it pings again to keep the UDP path open and drops silent
            /// speakers. It exits on the first wake after Disconnect nulls Monitor.
            /// </summary>
            void KeepPortAlive() {
                while (true) {
                    System.Threading.Thread.Sleep(5000);
                    if (Monitor == null)
                        break;
                    SendPing();
                    CloseOldTalkers();
                }
            }

            void CloseOldTalkers()
            {
                lock (Speakers)
                {
                    List<int> ToRemove = new List<int>();

                    long Curr = DateTime.Now.Ticks - BaseTime;

                    foreach (KeyValuePair<int, IncomingVoice> Vc in Speakers)
                    {
                        long diff = Curr - Vc.Value.LastNewData;
                        // 10,000,000 ticks is one second, so a speaker with no packet for over a
                        // second is stopped and removed. Its next packet creates a fresh decoder.
                        if (diff > 10000000)
                        {
                            //Reset that one
                            Vc.Value.StopSpeaking();
                            ToRemove.Add(Vc.Key);
                        }
                    }

                    // Removal waits until after the loop because a Dictionary cannot be changed
                    // while it is being enumerated.
                    foreach (int Re in ToRemove)
                    {
                        Speakers.Remove(Re);
                    }
                }
            }

            void KeepListening()
            {
				short[] Recvtemp = new short[Encoder.FrameSize * 2];

                while (true)
                {
                    byte[] Result = null;
                    IPEndPoint From = null;
                    try
                    {
                        Result = Cli.Receive(ref From);
                    }
                    catch
                    {
                        // Any receive error, including the one caused by Close in Disconnect, ends
                        // the thread.
                        break;
                    }
                    if (Listener == null)
                        break;

                    // Byte 0 is the packet type; 0x20 replies to pings carry no audio.
                    if (Result[0] == 0x20)
                    {
                        //Pong message received, ignore
                        continue;
                    }

                    long Curr = DateTime.Now.Ticks - BaseTime;

                    int SessionInt = 0;
                    // Bytes 1 to 4 hold the sender's session ID in network byte order.
                    SessionInt = BitConverter.ToInt32(Result, 1);
                    SessionInt = IPAddress.NetworkToHostOrder(SessionInt);
                    
                    IncomingVoice SourceVo = null;

                    // The lock covers only this lookup-or-create step; the jitter-buffer put below
                    // runs outside it.
                    lock (Speakers)
                    if (Speakers.ContainsKey(SessionInt))
                    {
                        //Known speaker, retrieve its decoder
                        SourceVo = Speakers[SessionInt];
                    }
                    else
                    {
                        //This speaker doesn't exist, create a decoder for it
                        SourceVo = Collab.CreateIVoice();
                        SourceVo.SpeakerID = SessionInt;
                        SourceVo.Decoder = new SpeexDecoder(Mode, true);
                        SourceVo.Buffer = new SpeexJitterBuffer(SourceVo.Decoder);
                        // If StartSpeaking throws, the error is logged and the speaker is still
                        // registered.
                        try
                        {
                            SourceVo.StartSpeaking();
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e.Message + " / " + e.StackTrace);
                        }
                        Speakers.Add(SessionInt, SourceVo);
                    }

					SourceVo.LastNewData = Curr;
                    
                    // Everything after the 5-byte header is one Speex payload, handed to the
                    // jitter buffer.
                    byte[] NewVoiceData = new byte[Result.Length - 5];
                    System.Buffer.BlockCopy(Result, 5, NewVoiceData, 0, Result.Length - 5);
                    SourceVo.Buffer.Put(NewVoiceData);
                    try
                    {
                        SourceVo.NewVoiceData();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("Exception: " + e.Message + " / " + e.StackTrace);
                    }

                    // Silence checks also run after every packet, not only on the five-second
                    // timer.
                    CloseOldTalkers();
				}
            }


        }

    }

}
