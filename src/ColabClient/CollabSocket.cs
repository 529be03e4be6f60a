/*
 * Wraps one TCP connection that carries framed protobuf packets: each packet is a 2-byte
 * big-endian type, then a 4-byte big-endian length prefix, then the serialized body. Connect opens
 * the connection and builds a reader and a writer over the same stream. The first read of IsReady
 * then moves State from Connecting to Connected. Callers read a type with GetNextPacketType and
 * then call FetchProto or SkipProto to consume the body, so these calls must stay paired to keep
 * the stream aligned. SendProto and SkipProto lock the stream object, which LockTarget exposes so
 * that other code can take the same lock.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using ProtoBuf;
using UnityEngine;

namespace ColabClient
{
    internal class CollabSocket
    {
        private TcpClient m_client;
        private IPEndPoint m_host;
        private NetworkStream BaseStream;
        /// <summary>
        /// Every read and write goes through this stream. Connect points it at the plain network
        /// stream, and Close clears it first so that a later SendProto returns false instead of
        /// writing.
        /// </summary>
        private Stream SSL;
        private BinaryReader Rdr;
        private BinaryWriter Wrtr;
        public SocketState State;
        /// <summary>
        /// Returns the stream object that SendProto and SkipProto lock on, or null once the socket
        /// is closed.
        /// </summary>
        public Stream LockTarget
        {
            get { return SSL; }
        }

        public bool IsDataAvailable
        {
            get
            {
                if (BaseStream == null)
                    return false;
                return BaseStream.DataAvailable;
            }
        }

        /// <summary>
        /// State becomes Connecting before the attempt. A connection failure sets Disconnected and
        /// rethrows, while success leaves State at Connecting until IsReady is read.
        /// </summary>
        public void Connect(IPEndPoint Host, string Name)
        {
            this.State = SocketState.Connecting;
            m_host = Host;
            try
            {
                m_client = new TcpClient();
                m_client.Connect(Host);
            }
            catch (Exception ex)
            {
                State = SocketState.Disconnected;
                throw ex;
            }

            BaseStream = m_client.GetStream();
            SSL = BaseStream;
            Rdr = new BinaryReader(SSL);
            Wrtr = new BinaryWriter(SSL);

        }

        /// <summary>
        /// Does nothing if the socket is already closed or never connected. It releases the reader,
        /// writer, stream and client but leaves State unchanged.
        /// </summary>
        public void Close()
        {
            if (this.SSL != null)
            {
                SSL = null;
                Rdr.Close();
                Wrtr.Close();
                BaseStream.Close();
                m_client.Close();
                m_client = null;
                BaseStream = null;
                Rdr = null;
                Wrtr = null;
            }            
        }

        /// <summary>
        /// Reading this property has a side effect: the first read after Connect promotes
        /// Connecting to Connected. It returns false before Connect, after Close, and in the
        /// Waiting or Disconnected states.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (Wrtr == null)
                    return false;
                if (State == SocketState.Connecting)
                {
                    State = SocketState.Connected;
                    return true;
                }
                else if (State == SocketState.Connected)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        private bool ValidateCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        private X509Certificate SelectCallback(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers)
        {
            return null;
        }

        /// <summary>
        /// Converts the type field from network order, so bytes 00 03 yield type 3. The call blocks
        /// until both bytes arrive.
        /// </summary>
        public CollabCx.PacketType GetNextPacketType()
        {
            // 2 bytes
            return (CollabCx.PacketType)IPAddress.NetworkToHostOrder(Rdr.ReadInt16());
        }

        public bool SendProto<T>(CollabCx.PacketType typ, T payload)
        {
            if (SSL == null)
                return false;
            // The lock keeps the type field and body of one packet together when several threads
            // send.
            lock (SSL)
            {

                try
                {
                    Wrtr.Write(IPAddress.HostToNetworkOrder((short)typ));
                    Wrtr.Flush();

                    // Writes the 4-byte big-endian length and then the protobuf body directly to
                    // the stream, after the writer flush above has pushed out the type bytes.
                    Serializer.SerializeWithLengthPrefix<T>(SSL, payload, PrefixStyle.Fixed32BigEndian);
                    SSL.Flush();
                    Wrtr.Flush();
                    return true;
                }
                catch (Exception ex)
                {
                    // On any failure the connection is torn down, and if Close itself throws,
                    // State is marked Disconnected instead.
                    Debug.LogError("Text Message Failure: " + ex.Message);
                    try
                    {
                        this.Close();
                    }
                    catch
                    {
                        State = SocketState.Disconnected;
                    }
                    return false;
                }
            }
        }

        public void SkipProto()
        {
            lock (SSL)
            {
                // Reads the 4-byte big-endian body length and discards that many bytes when the
                // length is below 1200000.
                int Length = IPAddress.NetworkToHostOrder(Rdr.ReadInt32());
                if (Length < 1200000)
                {
                    // Read the data...
                    Rdr.ReadBytes(Length);
                }
            }
        }

        public void FetchProto<T>(out T payload)
        {
            // Reads the length prefix and the body in one call, and unlike SkipProto it takes no
            // lock.
            payload = Serializer.DeserializeWithLengthPrefix<T>(SSL, PrefixStyle.Fixed32BigEndian);
        }

        public enum SocketState
        {
            Waiting,
            Connecting,
            Connected,
            Disconnected
        }

    }
}
