// Stand-in for Mirror (Mirror): a connection between server and client; sends packed messages through the active transport, or in-process for the host's own client. Own code; see README.
using System;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;
        public bool isReady;
        public NetworkIdentity identity;

        protected NetworkConnection(int connectionId)
        {
            this.connectionId = connectionId;
        }

        public void Send<T>(T message, int channelId = 0) where T : struct, NetworkMessage
        {
            using NetworkWriterPooled writer = NetworkWriterPool.Get();
            NetworkMessages.Pack(message, writer);
            Send(writer.ToArraySegment(), channelId);
        }

        public abstract void Send(ArraySegment<byte> segment, int channelId = 0);

        public abstract void Disconnect();

        public override string ToString()
        {
            return "connection(" + connectionId + ")";
        }
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) : base(connectionId)
        {
        }

        public override void Send(ArraySegment<byte> segment, int channelId = 0)
        {
            Transport.active.ServerSend(connectionId, segment, channelId);
        }

        public override void Disconnect()
        {
            isReady = false;
            Transport.active.ServerDisconnect(connectionId);
        }
    }

    public class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(0)
        {
        }

        public override void Send(ArraySegment<byte> segment, int channelId = 0)
        {
            Transport.active.ClientSend(segment, channelId);
        }

        public override void Disconnect()
        {
            isReady = false;
            NetworkClient.Disconnect();
        }
    }

    // The host's client side: bytes go straight to NetworkServer, copied so the sender may reuse its buffer.
    public class LocalConnectionToServer : NetworkConnectionToServer
    {
        public override void Send(ArraySegment<byte> segment, int channelId = 0)
        {
            NetworkServer.OnData(NetworkServer.localConnection, new ArraySegment<byte>(segment.ToArray()));
        }
    }

    // The host's server side of its own client: bytes go straight to NetworkClient.
    public class LocalConnectionToClient : NetworkConnectionToClient
    {
        public LocalConnectionToClient() : base(0)
        {
        }

        public override void Send(ArraySegment<byte> segment, int channelId = 0)
        {
            NetworkClient.OnData(new ArraySegment<byte>(segment.ToArray()));
        }

        public override void Disconnect()
        {
            isReady = false;
            NetworkServer.RemoveConnection(connectionId);
        }
    }
}
