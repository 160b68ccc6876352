/*
 * The board-side end of a sink: a one-connection point where routing and BFS always terminate. It
 * decides for each train whether to stop there or let it run out onto the Sink. Its saved data
 * keeps the Sink by name, and LinkPass1 resolves that name once the nodes exist.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class SinkEntry : Point
    {
        [System.Serializable]
        public new class SavedRailNetworkData : SavedRailNetworkData<SinkEntry>
        {
            private SavedNodeNameReference sink;

            private SavedRailNetworkData() { }

            public SavedRailNetworkData(SinkEntry sinkEntry) : base(sinkEntry)
            {
                sink = new SavedNodeNameReference(sinkEntry.Sink);
            }

            public override Node Create()
            {
                return new SinkEntry(gridPoint);
            }

            public override void LinkPass1(SinkEntry sinkEntry)
            {
                base.LinkPass1(sinkEntry);
                // The cast yields null if the saved name resolves to a node that is not a Sink.
                sinkEntry.Sink = sink.GetNode() as Sink;
            }
        }

        public Sink Sink;

        public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.One;
        
        public BoardSinkEntry BoardSinkEntry => (BoardSinkEntry)BoardNode;
        
        public override float Length => 0;

        /// <summary>
        /// The first connection that is not the Sink; First throws if there is none.
        /// </summary>
        public Connection RegularConnection => Connections.First(connection => !connection.Equals(Sink));

        public SinkEntry(Vector2 gridPoint) : base(gridPoint) { }

        public SinkEntry(Vector2 gridPoint, BoardSinkEntry boardSinkEntry, Sink sink) : base(gridPoint)
        {
            Sink = sink;
            BoardNode = boardSinkEntry;
        }

        
        /// <summary>
        /// No onward directions, so routing never passes through.
        /// </summary>
        public override IEnumerable<Connection> GetDirections(Connection from) => Enumerable.Empty<Connection>();
        
        public override string GetNamePrefix() => "Sink";

        public override bool IsDestinationForRouting(Connection incomingConnection) => true;

        public override bool IsBfsTerminal(Connection incomingConnection) => true;

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);
        
        public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            // Common stop reasons take priority, and a train coming back from the sink never stops
            // here.
            StopReason commonReason = base.ShallTrainStopHere(train, previousNode);
            if (commonReason != StopReason.NoStop)
                return commonReason;

            if (previousNode is Sink)
                return StopReason.NoStop;

            // Cases are tried in order and the first match wins. A train able to exit runs out,
            // except when it keeps its type: an urban train with a live contract stops for the
            // coach yard, and a non-prototype stops at the track end. An archived contract always
            // lets it exit. A train unable to exit stops at the track end if it is a detachment,
            // otherwise as an unfinished trial or an incomplete schedule.
            return train switch
            {
                { CanExitBoard: true, TrainType: TrainType.URBAN, ContractLeg.Contract.IsArchived: false, IsKeepType: true } => StopReason.DestinationCoachYard,
                { CanExitBoard: true, ContractLeg.Contract.IsArchived: true } => StopReason.NoStop,
                { CanExitBoard: true, IsKeepType: true, IsPrototype: false } => StopReason.TrackEnd,
                { CanExitBoard: true } => StopReason.NoStop,
                { CanExitBoard: false, DetachmentOf: not null } => StopReason.TrackEnd,
                { CanExitBoard: false, IsPrototype: true } => StopReason.UnfinishedTrial,
                { CanExitBoard: false, IsPrototype: false } => StopReason.IncompleteSchedule
            };
        }
    }
}
