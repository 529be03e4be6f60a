/*
 * UDP voice transport: Init resolves Host and connects a UdpClient to port SpeakTo. Write frames
 * audio behind a five-byte header and sends it, and Read blocks for one datagram and unpacks the
 * speaker. The header is a zero type byte followed by the speaker ID as a big-endian 32-bit
 * integer. Close drops the socket, so Init has to run again before more reads or writes.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace Chatterbox
{
    public class VoiceChatClient
    {
        public string Host;
        public short ListenOn;
        public short SpeakTo;

        private UdpClient Udp = null;
        private IPEndPoint Target = null;

        //Resolve IPEndPoint from HostName
        public static IPEndPoint GetIPEndPointFromHostName(string hostName, int port, bool throwIfMoreThanOneIP)
        {
            var addresses = Dns.GetHostAddresses(hostName);
            if (addresses.Length == 0)
            {
                throw new ArgumentException(
                    "Unable to retrieve address from specified host name.", 
                    "hostName"
                );
            }
            else if (throwIfMoreThanOneIP && addresses.Length > 1)
            {
                throw new ArgumentException(
                    "There is more that one IP address to the specified host.", 
                    "hostName"
                );
            }
            return new IPEndPoint(addresses[0], port); // Port gets validated here.
        }

        public void Close()
        {
            if (Udp == null)
                return;
            Udp.Close();
            Udp = null;
        }

        /// <summary>
        /// Builds a datagram of ln + 5 bytes: byte 0 is 0, bytes 1 to 4 hold Speaker in network
        /// order, and the audio follows, so 320 audio bytes become a 325-byte packet. Send errors,
        /// including a missing Init, are only logged.
        /// </summary>
        public void Write(byte[] buf, int ln, uint Speaker)
        {
            byte[] FinalBuf = new byte[ln + 5];
            Buffer.BlockCopy(buf, 0, FinalBuf, 5, ln); //Copy Sound Data into message

            int SpeakerValue = IPAddress.HostToNetworkOrder((int)Speaker);
            byte[] NBO = BitConverter.GetBytes(SpeakerValue);
            Buffer.BlockCopy(NBO, 0, FinalBuf, 1, NBO.Length); //Copy Saying User into Message

            FinalBuf[0] = 0x0;

            //Send it along
            try
            {
                Udp.Send(FinalBuf, FinalBuf.Length);
                Console.WriteLine("Sent Voice Data To " + Target.Port);
            }
            catch(Exception E)
            {
                Console.WriteLine(E.Message);
            }
        }

        public void Init()
        {
            IPEndPoint EP = GetIPEndPointFromHostName(Host, SpeakTo, false);
            Udp = new UdpClient();
            Udp.Connect(EP);
            Target = EP;
        }

        public VoicePacket Read()
        {
            VoicePacket Packet = new VoicePacket();
            Console.WriteLine("Requesting Incoming Voice Data...");
            // Receive replaces EP with the sender's address, and a datagram under five bytes makes
            // ToInt32 throw.
            IPEndPoint EP = new IPEndPoint(IPAddress.Any, ((IPEndPoint)Udp.Client.LocalEndPoint).Port);
            byte[] Bytes = Udp.Receive(ref EP);

            //The first byte doesn't matter, we assume type business.
            byte Type = Bytes[0];
            Packet.Offset = 5;
            Packet.Speaker = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Bytes, 1));
            Packet.Buffer = Bytes;

            return Packet;
        }

        public class VoicePacket
        {
            public int Speaker;
            public byte[] Buffer;
            public int Offset = 4;
        }
    }
}
