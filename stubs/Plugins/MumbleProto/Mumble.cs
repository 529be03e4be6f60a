// Replacement for the MumbleProto contracts (generated from Mumble.proto), written from their use in src/Scripts/CollabCx.cs:
// the messages and fields that the client reads and writes, with Mumble.proto's field numbers, for protobuf-net.
// An optional field that the client tests for presence has its xxxSpecified member.
using System.Collections.Generic;
using ProtoBuf;

namespace MumbleProto
{
    [ProtoContract]
    public class Version
    {
        [ProtoMember(1)] public uint version { get; set; }
        [ProtoMember(2)] public string release { get; set; }
        [ProtoMember(3)] public string os { get; set; }
        [ProtoMember(4)] public string os_version { get; set; }
    }

    [ProtoContract]
    public class UDPTunnel
    {
        [ProtoMember(1)] public byte[] packet { get; set; }
    }

    [ProtoContract]
    public class Authenticate
    {
        [ProtoMember(1)] public string username { get; set; }
        [ProtoMember(2)] public string password { get; set; }
        [ProtoMember(4)] public List<int> celt_versions { get; } = new List<int>();
        [ProtoMember(5)] public bool opus { get; set; }
    }

    [ProtoContract]
    public class Ping
    {
        [ProtoMember(2)] public uint good { get; set; }
    }

    [ProtoContract]
    public class Reject
    {
        string reasonValue;
        [ProtoMember(2)] public string reason { get { return reasonValue ?? ""; } set { reasonValue = value; } }
        public bool reasonSpecified { get { return reasonValue != null; } set { if (!value) reasonValue = null; } }
    }

    [ProtoContract]
    public class ServerSync
    {
        uint? sessionValue;
        [ProtoMember(1)] public uint session { get { return sessionValue ?? 0; } set { sessionValue = value; } }
        public bool sessionSpecified { get { return sessionValue != null; } set { if (!value) sessionValue = null; } }
    }

    [ProtoContract]
    public class ChannelRemove
    {
        [ProtoMember(1)] public uint channel_id { get; set; }
    }

    [ProtoContract]
    public class ChannelState
    {
        [ProtoMember(1)] public uint channel_id { get; set; }
        [ProtoMember(2)] public uint parent { get; set; }
        [ProtoMember(3)] public string name { get; set; }
        [ProtoMember(5)] public string description { get; set; }
        [ProtoMember(8)] public bool temporary { get; set; }
    }

    [ProtoContract]
    public class UserRemove
    {
        uint? actorValue;
        [ProtoMember(1)] public uint session { get; set; }
        [ProtoMember(2)] public uint actor { get { return actorValue ?? 0; } set { actorValue = value; } }
        public bool actorSpecified { get { return actorValue != null; } set { if (!value) actorValue = null; } }
    }

    [ProtoContract]
    public class UserState
    {
        uint? sessionValue, actorValue, channelValue;
        string nameValue;
        [ProtoMember(1)] public uint session { get { return sessionValue ?? 0; } set { sessionValue = value; } }
        public bool sessionSpecified { get { return sessionValue != null; } set { if (!value) sessionValue = null; } }
        [ProtoMember(2)] public uint actor { get { return actorValue ?? 0; } set { actorValue = value; } }
        public bool actorSpecified { get { return actorValue != null; } set { if (!value) actorValue = null; } }
        [ProtoMember(3)] public string name { get { return nameValue ?? ""; } set { nameValue = value; } }
        public bool nameSpecified { get { return nameValue != null; } set { if (!value) nameValue = null; } }
        [ProtoMember(4)] public uint user_id { get; set; }
        [ProtoMember(5)] public uint channel_id { get { return channelValue ?? 0; } set { channelValue = value; } }
        public bool channel_idSpecified { get { return channelValue != null; } set { if (!value) channelValue = null; } }
    }

    [ProtoContract]
    public class TextMessage
    {
        [ProtoMember(1)] public uint actor { get; set; }
        [ProtoMember(3)] public List<uint> channel_id { get; } = new List<uint>();
        [ProtoMember(4)] public List<uint> tree_id { get; } = new List<uint>();
        [ProtoMember(5)] public string message { get; set; }
    }

    [ProtoContract]
    public class CryptSetup
    {
        [ProtoMember(2)] public byte[] client_nonce { get; set; }
    }
}
