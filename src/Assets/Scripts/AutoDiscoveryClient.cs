/*
 * Finds a server on the local network by UDP broadcast and returns its address and ports.
 * GetRunningServer sends one request, then blocks until the first reply or the 5 second receive
 * timeout. It returns null on a timeout, a malformed reply or any socket error.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ARDI
{
    public class AutoDiscoveryClient
    {
        public class ServerDetails
        {
            public string Name;
            public IPEndPoint Endpoint;
            public int WebServerPort;
        }

        public int PortNumber = 19250;
        public string ServerName = "ARDI";
        public static string BroadcastAddress = "255.255.255.255";

        public AutoDiscoveryClient()
        {

        }

        public ServerDetails GetRunningServer()
        {
            UdpClient udp = new UdpClient();
            udp.EnableBroadcast = true;
            udp.Client.ReceiveTimeout = 5000;
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(BroadcastAddress), PortNumber);

            try
            {
                // Request layout: three fixed header bytes, one byte holding the name length, then
                // the ASCII name.
                byte[] S = new byte[4 + ServerName.Length];
                Encoding.ASCII.GetBytes(ServerName, 0, ServerName.Length, S, 4);

                S[0] = 5;
                S[1] = 200;
                S[2] = 100;
                S[3] = (byte)(ServerName.Length);

                udp.Send(S, S.Length, ep);

                S = udp.Receive(ref ep);
                string Message = Encoding.ASCII.GetString(S);
                // Expects "ACK|port|webPort". The endpoint takes the replying sender's address
                // with the second field as its port, and a missing third field gives web port 0.
                string[] BS = Message.Split(new Char[] { '|' });
                try
                {
                    if (BS[0] == "ACK")
                    {
                        int CP = int.Parse(BS[1]);

                        int WP = 0;
                        if (BS.Length > 2)
                        {
                            WP = int.Parse(BS[2]);
                        }
                        return new ServerDetails() { Name = Message, Endpoint = new IPEndPoint(ep.Address, CP), WebServerPort = WP };

                    }
                } catch
                {

                }
            } catch
            {

            }
            return null;
        }
    }
}
