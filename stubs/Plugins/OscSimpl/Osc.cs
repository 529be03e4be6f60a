// Replacement for OscSimpl (Open Sound Control for Unity), written from its callers in src/:
// OscIn, OscOut and OscMessage doing OSC 1.0 over UDP, with the encoding in namespace OscSimpl.
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class OscMessage
{
    public string address;
    public List<object> args = new List<object>();
    public OscMessage(string address, params object[] args) { this.address = address; this.args.AddRange(args); }
    public override string ToString() { return address + " " + string.Join(" ", args); }
}

// Receives OSC on a UDP port; messages are handed to the mapped methods on the main thread, in Update.
public class OscIn : MonoBehaviour
{
    readonly Dictionary<string, List<Action<OscMessage>>> mappings = new Dictionary<string, List<Action<OscMessage>>>();
    readonly Queue<OscMessage> received = new Queue<OscMessage>();
    UdpClient socket;

    public bool isOpen { get { return socket != null; } }
    public int port { get; private set; }

    public bool Open(int port)
    {
        Close();
        try { socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); }
        catch (SocketException e) { Debug.LogWarning("OscIn could not open port " + port + ": " + e.Message); return false; }
        this.port = ((IPEndPoint)socket.Client.LocalEndPoint).Port;
        UdpClient listening = socket;
        Task.Run(() => Receive(listening));
        return true;
    }
    async Task Receive(UdpClient s)
    {
        while (true)
        {
            UdpReceiveResult r;
            try { r = await s.ReceiveAsync(); }
            catch (Exception) { return; }
            foreach (OscMessage m in OscSimpl.OscCodec.Decode(r.Buffer))
                lock (received) received.Enqueue(m);
        }
    }
    public void Close()
    {
        if (socket == null) return;
        socket.Close();
        socket = null;
    }

    public void Map(string address, Action<OscMessage> method)
    {
        if (!mappings.TryGetValue(address, out List<Action<OscMessage>> list)) mappings[address] = list = new List<Action<OscMessage>>();
        list.Add(method);
    }
    public void MapFloat(string address, Action<float> method) { Map(address, m => { if (m.args.Count > 0 && m.args[0] is float f) method(f); }); }
    public void MapInt(string address, Action<int> method) { Map(address, m => { if (m.args.Count > 0 && m.args[0] is int i) method(i); }); }
    public void UnmapAll(string address) { mappings.Remove(address); }

    void Update()
    {
        while (true)
        {
            OscMessage m;
            lock (received) { if (received.Count == 0) return; m = received.Dequeue(); }
            if (mappings.TryGetValue(m.address, out List<Action<OscMessage>> list))
                foreach (Action<OscMessage> a in list.ToArray()) a(m);
        }
    }
    void OnDestroy() { Close(); }
}

// Sends OSC messages over UDP to one address and port.
public class OscOut : MonoBehaviour
{
    UdpClient socket;
    IPEndPoint target;
    public bool isOpen { get { return socket != null; } }

    public bool Open(int port, string ip)
    {
        Close();
        if (!IPAddress.TryParse(ip, out IPAddress address)) return false;
        target = new IPEndPoint(address, port);
        socket = new UdpClient(address.AddressFamily);
        return true;
    }
    public void Close()
    {
        if (socket == null) return;
        socket.Close();
        socket = null;
    }
    public bool Send(string address, params object[] args)
    {
        if (socket == null) return false;
        byte[] data = OscSimpl.OscCodec.Encode(new OscMessage(address, args));
        socket.Send(data, data.Length, target);
        return true;
    }
    void OnDestroy() { Close(); }
}

namespace OscSimpl
{
    // OSC 1.0: padded strings, big-endian int32 and float32, type tags i f s T F; bundles are unpacked.
    public static class OscCodec
    {
        public static byte[] Encode(OscMessage message)
        {
            List<byte> data = new List<byte>();
            StringBuilder tags = new StringBuilder(",");
            List<byte> body = new List<byte>();
            foreach (object a in message.args)
            {
                switch (a)
                {
                    case int i: tags.Append('i'); body.AddRange(BigEndian(BitConverter.GetBytes(i))); break;
                    case float f: tags.Append('f'); body.AddRange(BigEndian(BitConverter.GetBytes(f))); break;
                    case string s: tags.Append('s'); body.AddRange(Padded(s)); break;
                    case bool b: tags.Append(b ? 'T' : 'F'); break;
                    default: throw new ArgumentException("OSC cannot carry " + a);
                }
            }
            data.AddRange(Padded(message.address));
            data.AddRange(Padded(tags.ToString()));
            data.AddRange(body);
            return data.ToArray();
        }

        public static List<OscMessage> Decode(byte[] data)
        {
            List<OscMessage> result = new List<OscMessage>();
            try { Decode(data, 0, data.Length, result); }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException) { Debug.LogWarning("Malformed OSC packet: " + e.Message); }
            return result;
        }

        static void Decode(byte[] d, int start, int end, List<OscMessage> result)
        {
            int p = start;
            string address = ReadString(d, ref p, end);
            if (address == "#bundle")
            {
                p += 8; // time tag
                while (p + 4 <= end)
                {
                    int size = ReadInt(d, ref p);
                    if (size < 0 || p + size > end) throw new ArgumentException("bad bundle element size");
                    Decode(d, p, p + size, result);
                    p += size;
                }
                return;
            }
            OscMessage m = new OscMessage(address);
            string tags = p < end ? ReadString(d, ref p, end) : ",";
            foreach (char t in tags.Substring(1))
            {
                switch (t)
                {
                    case 'i': m.args.Add(ReadInt(d, ref p)); break;
                    case 'f':
                        {
                            byte[] b = new byte[4];
                            Array.Copy(d, p, b, 0, 4);
                            p += 4;
                            m.args.Add(BitConverter.ToSingle(BigEndian(b), 0));
                            break;
                        }
                    case 's': m.args.Add(ReadString(d, ref p, end)); break;
                    case 'T': m.args.Add(true); break;
                    case 'F': m.args.Add(false); break;
                    default: throw new ArgumentException("unknown OSC type tag " + t);
                }
            }
            result.Add(m);
        }

        static byte[] BigEndian(byte[] b) { if (BitConverter.IsLittleEndian) Array.Reverse(b); return b; }
        static byte[] Padded(string s)
        {
            byte[] text = Encoding.UTF8.GetBytes(s);
            byte[] padded = new byte[(text.Length + 4) & ~3];
            Array.Copy(text, padded, text.Length);
            return padded;
        }
        static int ReadInt(byte[] d, ref int p)
        {
            int v = d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3];
            p += 4;
            return v;
        }
        static string ReadString(byte[] d, ref int p, int end)
        {
            int zero = Array.IndexOf(d, (byte)0, p, end - p);
            if (zero < 0) throw new ArgumentException("unterminated OSC string");
            string s = Encoding.UTF8.GetString(d, p, zero - p);
            p = (zero + 4) & ~3;
            return s;
        }
    }
}
