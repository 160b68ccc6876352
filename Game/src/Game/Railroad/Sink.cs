/*
 * An exit connection that trains run onto to leave the board. Its first endpoint is the spot on
 * the board and its second is pushed far off-grid by a fixed offset. It is very long,
 * discontinuous, and disposes of a train once the whole train is on it and not heading back toward
 * a sink entry.
 */
using System;
using Game.Board;
using Game.Contract;
using Game.Train;
using UnityEngine;

namespace Game.Railroad
{
    public class Sink : Connection, ISpotConnection
    {
        [Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<Sink>
        {
            private SavedRailNetworkData() { }

            public SavedRailNetworkData(Sink sink) : base(sink) { }

            public override Node Create()
            {
                return new Sink(endPointGridPoints);
            }
        }
        
        /// <summary>
        /// Example: entry (3, 4) gives a track end at (100003, 100004).
        /// </summary>
        private static readonly Vector2 trackEndGridPointOffset = new Vector2(100000, 100000);

        public Vector2 TrackEndGridPoint => EndPointGridPoints[1];
        
        public override bool Discontinuity => true;

        public Sink(Vector2 entryGridPoint, BoardSink boardSink) : this(new[] { entryGridPoint, entryGridPoint + trackEndGridPointOffset })
        {
            BoardNode = boardSink;
        }
        
        public override string GetNamePrefix() => "Sink";
        
        public BoardSink BoardSink => (BoardSink)BoardNode;
        
        public override float Length => 10000f;
        
        public override BoardConnection BoardConnection => BoardSink;
        
        /// <summary>
        /// Allows the highest index in Speeds.
        /// </summary>
        public override int MaxSpeedIdx => Speeds.Count - 1;
        
        public Vector2 SpotGridPoint => EndPointGridPoints[0];
        
        private Sink(Vector2[] endPointGridPoints) : base(endPointGridPoints) { }
        
        /// <summary>
        /// Gives v = sqrt(2 × (d − margin)), the speed that unit deceleration brings to zero within
        /// the braking distance minus the safety margin. Example: a remaining 32 gives 8. Distances
        /// under the margin yield NaN.
        /// </summary>
        public override float TrainSpawnSpeed(Train.Train train, float brakingDistance) => (float)Math.Sqrt(2 * (brakingDistance - TrainMetrics.SafetyMargin));

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        public override bool ShallDisposeTrain(Train.Train train)
        {
            // Head and tail both on this sink means the whole train is on it.
            if (train.Head != this)
                return false;
            if (train.Head != train.Tail)
                return false;
            if (train.HeadsTowards is SinkEntry)
                return false;
            return true;
        }
    }
}
