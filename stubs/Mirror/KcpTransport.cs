// Stand-in for kcp2k (kcp2k): a loopback-only transport on 127.0.0.1:Port; frames (4-byte length + bytes) over TCP, received on worker threads, raised in the update calls. Own code; see README.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mirror;

namespace kcp2k
{
    public class KcpTransport : Transport
    {
        public ushort Port = 7777;

        TcpListener listener;
        readonly ConcurrentDictionary<int, TcpClient> serverClients = new ConcurrentDictionary<int, TcpClient>();
        readonly ConcurrentQueue<Action> serverEvents = new ConcurrentQueue<Action>();
        int nextConnectionId;

        TcpClient client;
        readonly ConcurrentQueue<Action> clientEvents = new ConcurrentQueue<Action>();
        volatile bool clientConnected;

        static bool IsLoopback(string host)
        {
            return host == "localhost" || (IPAddress.TryParse(host, out IPAddress address) && IPAddress.IsLoopback(address));
        }

        public override void ClientConnect(string address)
        {
            Connect(address, Port);
        }

        public override void ClientConnect(Uri uri)
        {
            Connect(uri.Host, uri.IsDefaultPort || uri.Port < 0 ? Port : uri.Port);
        }

        void Connect(string host, int port)
        {
            if (!IsLoopback(host))
            {
                // Any other host fails on the next ClientEarlyUpdate, with a DnsResolve error
                // followed by a disconnect. In kcp2k, the host would be resolved and contacted.
                clientEvents.Enqueue(() => OnClientError?.Invoke(TransportError.DnsResolve, "only loopback addresses are reachable: " + host));
                clientEvents.Enqueue(() => OnClientDisconnected?.Invoke());
                return;
            }
            TcpClient tcp = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
            client = tcp;
            new Thread(() =>
            {
                try
                {
                    tcp.Connect(IPAddress.Loopback, port);
                }
                catch (SocketException e)
                {
                    clientEvents.Enqueue(() => OnClientError?.Invoke(TransportError.Refused, e.Message));
                    clientEvents.Enqueue(() => OnClientDisconnected?.Invoke());
                    return;
                }
                clientConnected = true;
                clientEvents.Enqueue(() => OnClientConnected?.Invoke());
                ReceiveLoop(tcp, data => clientEvents.Enqueue(() => OnClientDataReceived?.Invoke(data, 0)));
                bool wasConnected = clientConnected;
                clientConnected = false;
                if (wasConnected)
                {
                    clientEvents.Enqueue(() => OnClientDisconnected?.Invoke());
                }
            }) { IsBackground = true, Name = "KcpTransport client" }.Start();
        }

        /// <summary>
        /// The channelId is ignored. Every message travels over one TCP stream, reliable and in
        /// order, even when kcp2k would send it on its unreliable channel.
        /// </summary>
        public override void ClientSend(ArraySegment<byte> segment, int channelId = 0)
        {
            if (clientConnected)
            {
                SendFrame(client, segment);
            }
        }

        public override void ClientDisconnect()
        {
            clientConnected = false;
            client?.Close();
            client = null;
        }

        public override void ClientEarlyUpdate()
        {
            while (clientEvents.TryDequeue(out Action raise))
            {
                raise();
            }
        }

        public override Uri ServerUri()
        {
            // The host is always 127.0.0.1. kcp2k puts the machine's host name in this URI.
            return new UriBuilder("kcp", "127.0.0.1", Port).Uri;
        }

        public override void ServerStart()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            TcpListener current = listener;
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient tcp;
                    try
                    {
                        tcp = current.AcceptTcpClient();
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                        return;
                    }
                    tcp.NoDelay = true;
                    int id = Interlocked.Increment(ref nextConnectionId);
                    serverClients[id] = tcp;
                    serverEvents.Enqueue(() => OnServerConnected?.Invoke(id));
                    new Thread(() =>
                    {
                        ReceiveLoop(tcp, data => serverEvents.Enqueue(() => OnServerDataReceived?.Invoke(id, data, 0)));
                        if (serverClients.TryRemove(id, out _))
                        {
                            serverEvents.Enqueue(() => OnServerDisconnected?.Invoke(id));
                        }
                    }) { IsBackground = true, Name = "KcpTransport connection " + id }.Start();
                }
            }) { IsBackground = true, Name = "KcpTransport listener" }.Start();
        }

        public override void ServerSend(int connectionId, ArraySegment<byte> segment, int channelId = 0)
        {
            if (serverClients.TryGetValue(connectionId, out TcpClient tcp))
            {
                // As with ClientSend, the channel is ignored and the frame is written to the
                // connection's TCP stream.
                SendFrame(tcp, segment);
            }
        }

        public override void ServerDisconnect(int connectionId)
        {
            if (serverClients.TryRemove(connectionId, out TcpClient tcp))
            {
                tcp.Close();
                serverEvents.Enqueue(() => OnServerDisconnected?.Invoke(connectionId));
            }
        }

        public override void ServerStop()
        {
            listener?.Stop();
            listener = null;
            foreach (KeyValuePair<int, TcpClient> entry in serverClients)
            {
                entry.Value.Close();
            }
            serverClients.Clear();
            serverEvents.Clear();
        }

        public override void ServerEarlyUpdate()
        {
            while (serverEvents.TryDequeue(out Action raise))
            {
                raise();
            }
        }

        static void SendFrame(TcpClient tcp, ArraySegment<byte> segment)
        {
            byte[] frame = new byte[4 + segment.Count];
            BitConverter.TryWriteBytes(frame.AsSpan(0, 4), segment.Count);
            segment.AsSpan().CopyTo(frame.AsSpan(4));
            try
            {
                lock (tcp)
                {
                    tcp.GetStream().Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                tcp.Close();
            }
        }

        static void ReceiveLoop(TcpClient tcp, Action<ArraySegment<byte>> onFrame)
        {
            try
            {
                NetworkStream stream = tcp.GetStream();
                byte[] header = new byte[4];
                while (true)
                {
                    stream.ReadExactly(header, 0, 4);
                    byte[] data = new byte[BitConverter.ToInt32(header, 0)];
                    stream.ReadExactly(data, 0, data.Length);
                    onFrame(new ArraySegment<byte>(data));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException || e is EndOfStreamException)
            {
                tcp.Close();
            }
        }
    }
}
