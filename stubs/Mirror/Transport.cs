// Stand-in for Mirror (Mirror): base class of transports: connect/send/disconnect on the client and server sides, events raised from the update calls on the main thread. Own code; see README.
using System;
using UnityEngine;

namespace Mirror
{
    public abstract class Transport : MonoBehaviour
    {
        public static Transport active;

        public Action OnClientConnected;
        public Action<ArraySegment<byte>, int> OnClientDataReceived;
        public Action OnClientDisconnected;
        public Action<TransportError, string> OnClientError;
        public Action<int> OnServerConnected;
        public Action<int, ArraySegment<byte>, int> OnServerDataReceived;
        public Action<int> OnServerDisconnected;
        public Action<int, TransportError, string> OnServerError;

        public abstract void ClientConnect(string address);

        public virtual void ClientConnect(Uri uri)
        {
            ClientConnect(uri.Host);
        }

        public abstract void ClientSend(ArraySegment<byte> segment, int channelId = 0);

        public abstract void ClientDisconnect();

        public abstract Uri ServerUri();

        public abstract void ServerStart();

        public abstract void ServerSend(int connectionId, ArraySegment<byte> segment, int channelId = 0);

        public abstract void ServerDisconnect(int connectionId);

        public abstract void ServerStop();

        public virtual void ClientEarlyUpdate()
        {
        }

        public virtual void ServerEarlyUpdate()
        {
        }
    }
}
