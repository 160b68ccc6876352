/*
 * Captures a semaphore's runtime routing state as a serializable snapshot and replays it onto a
 * node later. The constructor packs the current route target and then the auto-route queue into
 * one array of connection names. Load resolves those names through the node repository, which
 * restores the current route, refills the queue and reapplies perpetual mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Game.Railroad
{
    [Serializable]
    public class SavedSemaphoreState : SavedNodeState
    {
        public readonly string[] Connected;
        public readonly bool PerpetualAutoRoute;
        public readonly bool? IsActing;

        private SavedSemaphoreState() { }

        public SavedSemaphoreState(Semaphore semaphore) : base(semaphore)
        {
            IsActing = semaphore.IsActing;
            // CurrentRouteTo goes first even when null, so Connected always has at least one slot
            // and queued destinations start at index 1. Example: no current route and queue [A, B]
            // gives [null, "A", "B"].
            IEnumerable<Connection> toSave = new List<Connection> { semaphore.CurrentRouteTo }.Concat(semaphore.AutoRouteQueue);
            Connected = toSave.Select(c => c?.Name).ToArray();
            PerpetualAutoRoute = semaphore.PerpetualAutoRouteTo != null;
        }

        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);
            if (!(toNode is Semaphore semaphore))
                return;

            // A snapshot with no IsActing value loads as acting.
            semaphore.IsActing = IsActing ?? true;

            if (Connected.Length > 0 && Connected[0] != null)
                semaphore.CurrentRouteTo = (Connection)nodeRepository.GetNodeByName(Connected[0]);
            
            Connected.Skip(1).Where(nodeName => nodeName != null).Select(nodeName => (Connection)nodeRepository.GetNodeByName(nodeName)).ForEach(connection =>
            {
                semaphore.EnqueueAutoRoute(connection);
            });

            // The PerpetualAutoRouteTo setter clears the queue, so the queue just rebuilt shrinks
            // to its first entry; First() needs at least one queued name to have been restored.
            if (PerpetualAutoRoute)
            {
                semaphore.PerpetualAutoRouteTo = semaphore.AutoRouteQueue.First();
            }
        }
    }
}
