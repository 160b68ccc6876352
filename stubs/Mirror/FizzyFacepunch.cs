// Stand-in for FizzySteamworks (Mirror.FizzySteam): Steam's peer-to-peer transport; no Steam network here, so a server hears no peers and a client connect fails. Own code; see README.
using System;
using System.Collections.Generic;
using Mirror;

namespace Mirror.FizzySteam
{
    public class FizzyFacepunch : Transport
    {
        bool serverActive;
        readonly Queue<Action> clientEvents = new Queue<Action>();

        public override void ClientConnect(string address)
        {
            clientEvents.Enqueue(() => OnClientError?.Invoke(TransportError.Refused, "no Steam network: can't reach " + address));
            clientEvents.Enqueue(() => OnClientDisconnected?.Invoke());
        }

        public override void ClientSend(ArraySegment<byte> segment, int channelId = 0)
        {
        }

        public override void ClientDisconnect()
        {
        }

        public override void ClientEarlyUpdate()
        {
            while (clientEvents.Count > 0)
            {
                clientEvents.Dequeue()();
            }
        }

        public override Uri ServerUri()
        {
            // The host is fixed at 0 here. FizzySteamworks builds this URI from the local Steam
            // ID.
            return new Uri("steam://0/");
        }

        public override void ServerStart()
        {
            serverActive = true;
        }

        public override void ServerSend(int connectionId, ArraySegment<byte> segment, int channelId = 0)
        {
        }

        public override void ServerDisconnect(int connectionId)
        {
        }

        public override void ServerStop()
        {
            serverActive = false;
        }
    }
}
