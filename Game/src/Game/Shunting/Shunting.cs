using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Utils;
using UnityEngine.Assertions;

namespace Game.Shunting
{
    /// <summary>
    /// Works out, for the trains on one track, whether a running train must brake or has collided,
    /// and which touching trains should be coupled.
    /// </summary>
    public class Shunting
    {
        /// <summary>
        /// A tenth of one piece length; spans closer than this count as touching.
        /// </summary>
        private static readonly float SafetyMargin = TrainMetrics.PieceLength / 10f; // [M]
        public static readonly int MaxSpeedKmph = 30;
        /// <summary>
        /// Kilometres per hour divided by 3.6 gives metres per second, so 30 km/h is about 8.33
        /// m/s.
        /// </summary>
        public static readonly float MaxSpeed = MaxSpeedKmph / 3.6f;
        public Track Track;
        
        /// <summary>
        /// The nearest train ahead of a running train and the gap to it in metres.
        /// </summary>
        private class NextTrain
        {
            public readonly TrainSpan trainSpan;
            public readonly float distance;

            public NextTrain(TrainSpan trainSpan, float distance)
            {
                this.trainSpan = trainSpan;
                this.distance = distance;
            }
        }

        /// <summary>
        /// One train's occupied interval on this track, with its speed signed along the track's
        /// direction.
        /// </summary>
        public class TrainSpan
        {
            public readonly Train.Train Train;
            public readonly float Start;
            public readonly float End;
            public readonly float SpeedTowardsEnd;

            /// <summary>
            /// The train must occupy this track; if it does not, trackIndex stays -1 and the index
            /// lookup throws.
            /// </summary>
            public TrainSpan(Shunting shunting, Train.Train train)
            {
                Train = train;
                var occupiedSegments = Train.OccupiedSegments;
                // Get train occupancy on the given track 
                int trackIndex = -1;
                for (int i = 0; i < occupiedSegments.Count; i++)
                {
                    if (occupiedSegments.Nodes[i] == shunting.Track)
                    {
                        trackIndex = i;
                        break;
                    }
                }
                Start = occupiedSegments.Starts[trackIndex];
                End = occupiedSegments.Ends[trackIndex];
                // Determine end/ssems of the track and train's directions.
                // This tells us whether the train is in the primary or secondary lane in relation to track allocation.
                Point towards;
                // A train whose head is elsewhere is oriented by the first occupied node that is
                // one of this track's endpoints.
                if (train.Head == shunting.Track)
                    towards = Train.HeadsTowards;
                else
                {
                    int operatingSegmentsIndex = -1;
                    for (int i = 0; i < occupiedSegments.Count; i++)
                    {
                        if (shunting.Track.EndPoints.Contains(occupiedSegments.Nodes[i]))
                        {
                            operatingSegmentsIndex = i;
                            break;
                        }
                    }
                    towards = occupiedSegments.Nodes[operatingSegmentsIndex] as Point;
                }
                // Record speed towards end
                if (towards == shunting.Track.EndPoints[1])
                    SpeedTowardsEnd = train.CurrentSpeed;
                else
                    SpeedTowardsEnd = -train.CurrentSpeed;
            }
        }
        

        /// <summary>
        /// Trains currently on the managed track.
        /// </summary>
        private List<Train.Train> Trains => Track.Trains;
        
        public Shunting(Track track)
        {
            Track = track;
        }
        
        /// <summary>
        /// Result of checking a running train against the next train in its direction.
        /// </summary>
        public enum StopMode
        {
            NONE, // None found on the Track
            BRAKING,  // Running into the train behind, we need to start braking now.
            COLISION  // Too late! Conflict
        }

        /// <summary>
        /// Spans are rebuilt on every call, so the result reflects current positions and speeds.
        /// </summary>
        public StopMode ShallStopBesideTrain(Train.Train runningTrain)
        {
            // Only trains already on the managed track can be checked.
            if (!Trains.Contains(runningTrain))
                throw new NotImplementedException("runningTrain outside managed Track is not supported yet");
            
            // 1. Create track-allocation set
            var trackAllocation = Trains.ToList().Select(train => new TrainSpan(this, train)).OrderBy(span => span.Start).ToList();

            // Null when nothing lies ahead, which means no stop is needed.
            var nextTrain = ResolveNextTrain(runningTrain, trackAllocation);
            
            if (nextTrain == null)
                return StopMode.NONE;
            
            // 2. Resolve next train
            if (nextTrain.distance < SafetyMargin)
                return StopMode.COLISION;
            // Braking starts once the two trains' lookaheads together exceed the gap, e.g. 40 + 30
            // > 60.
            if (runningTrain.NecessaryLookahead + nextTrain.trainSpan.Train.NecessaryLookahead > nextTrain.distance)
            {
                return StopMode.BRAKING;
            }
            return StopMode.NONE;
        }
        
        
        /// <summary> Returns a set of trains that shall be joined.
        ///  The trains must be in lane to collide and the first must approach the other.
        /// </summary>
        public Train.Train[] TrainsToMerge()
        {
            //  Precondition check is not needed because if the trains collide they are in the same lane and order
            //  on the allocation is the same as on track.
            var trackAllocation = Trains.ToList().Select(train => new TrainSpan(this, train)).OrderBy(span => span.Start).ToList();
            // 3. Choose nearest colliding train pair
            var empty = new List<Train.Train[]>();
            // Each span is paired with the one before it; idx counts from zero over the skipped
            // list, so trackAllocation[idx] is the previous span. Only the first matching pair is
            // returned, or null when none matches.
            return trackAllocation.Skip(1).SelectMany((t2, idx) =>
            {
                var t1 = trackAllocation[idx];
                // A gap wider than the safety margin means the pair is not touching.
                if(t2.Start - t1.End > SafetyMargin) // not Colliding
                    return empty;
                // The relative speed along the track must be negative, meaning the two are
                // closing.
                if(t2.SpeedTowardsEnd - t1.SpeedTowardsEnd >=0) // not is running away from t1
                    return empty;
                if(t1.Train.Head != t2.Train.Head) // they are not in the same lane
                    return empty;
                return new List<Train.Train[]>(){
                    new Train.Train[] {t1.Train, t2.Train}
                };
            }).FirstOrDefault();
        }

        /// <summary>
        /// Finds the nearest train ahead of the running train in its direction of travel, from
        /// spans sorted by Start.
        /// </summary>
        private NextTrain ResolveNextTrain(Train.Train runningTrain, List<TrainSpan> trackAllocation)
        {
            if(trackAllocation.Count == 0)
                return null;
            var orderedTrains = trackAllocation.Select(trainSpan => trainSpan.Train).ToList();
            float distance;
            TrainSpan next;
            // If the head is on this track, the neighbour in the sorted spans is the next train.
            if (runningTrain.Head == Track) // Either next within Track, or coliding issue
            {
                // The index matches trackAllocation because orderedTrains keeps the same order.
                int index = orderedTrains.IndexOf(runningTrain);
                if (runningTrain.HeadsTowards == Track.EndPoints[1])
                {
                    // Can I access the nextTrain?
                    if (runningTrain == trackAllocation.Last().Train)
                    {
                        return null;
                    }
                    // Moving towards EndPoints[1], the next train has the next larger Start; the
                    // gap runs from this End to that Start.
                    next = trackAllocation[index + 1];
                    distance = next.Start - trackAllocation[index].End;
                    return new NextTrain(trainSpan: next, distance: distance);
                }
                if (runningTrain.HeadsTowards == Track.EndPoints[0])
                {
                    // Can I access the nextTrain?
                    if (index == 0)
                    {
                        return null;
                    }
                    // Moving towards EndPoints[0], the next train is the previous span; the gap
                    // runs from its End to this Start.
                    next = trackAllocation[index - 1];
                    distance = trackAllocation[index].Start - next.End;
                    return new NextTrain(trainSpan: next, distance: distance);
                }

                // A head on this track is expected to point at one of its two endpoints.
                throw new AssertionException("Error in code - conditions shall be complementary but are not", null);
            }
            else // Next train found by collecting the nodes
            {
                // Running into grave yard?
                if (runningTrain.OccupiedNodes.Contains(Track))
                {
                    // Part of the train is already on this track while its head is not, so the
                    // train is leaving it.
                    return null;
                }
                // Otherwise the distance is summed over lookahead segments up to the first
                // endpoint of this track.
                var lookaheadSegments = runningTrain.SegmentsInLookahead;
                int endIndex = -1;
                float travelledUntilTrack = 0;
                for (int i = 0; i < lookaheadSegments.Count; i++)
                {
                    travelledUntilTrack += lookaheadSegments.Length(i);
                    if (Track.EndPoints.Contains(lookaheadSegments.Nodes[i]))
                    {
                        endIndex = i;
                        break;
                    }
                }

                // The lookahead does not reach this track.
                if (endIndex == -1)
                {
                    return null;
                }
                
                // Entering at EndPoints[0], the first train is met after its Start; entering at
                // EndPoints[1], the last train is met after Track.Length minus its End.
                if (lookaheadSegments.Nodes[endIndex] as Point == Track.EndPoints[0])
                {
                    next = trackAllocation.First();
                    travelledUntilTrack += next.Start;
                }
                else
                {
                    next = trackAllocation.Last();
                    travelledUntilTrack += Track.Length - next.End;
                }
                return new NextTrain(trainSpan: next, distance: travelledUntilTrack);
            }
        }

        /// <summary>
        /// The stopped train standing against the given service loco, which the loco can pick up.
        /// </summary>
        public static Train.Train FindPickupCandidate(Train.Train serviceLoco)
        {
            return FindTouchingTrain(serviceLoco, other => !other.IsServiceLoco);
        }

        /// <summary>
        /// The stopped service loco standing against the given train, which can couple to it.
        /// </summary>
        public static Train.Train FindCoupleCandidate(Train.Train train)
        {
            return FindTouchingTrain(train, other => other.IsServiceLoco);
        }

        private static Train.Train FindTouchingTrain(Train.Train train, Func<Train.Train, bool> accepts)
        {
            foreach (var track in train.OccupiedNodes.OfType<Track>())
            {
                var shunting = new Shunting(track);
                var own = new TrainSpan(shunting, train);
                foreach (var other in shunting.Trains)
                {
                    if (other == train || other.CurrentSpeed != 0f || !accepts(other))
                        continue;
                    var span = new TrainSpan(shunting, other);
                    if (span.Start - own.End <= SafetyMargin && own.Start - span.End <= SafetyMargin)
                        return other;
                }
            }
            return null;
        }
    }
}
