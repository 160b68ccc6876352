/*
 * Builds, from a train's occupied nodes, a list of board points with two per vehicle, plus the
 * vehicle type of each pair. Two cursors advance together. One yields each vehicle's start and end
 * distance along the train, and the other walks the board polylines of the occupied tracks,
 * summing distance as it goes. Each vehicle distance is turned into a point by interpolating
 * between the two track points around it. The finished list is stored relative to its first point,
 * which becomes Position, and compared with the previous list to report change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board
{
    public class TrackOverlay
    {
        /// <summary>
        /// Points of the last build, each relative to the first point; normally start and end of
        /// each vehicle in order.
        /// </summary>
        [NotNull]
        private readonly List<Vector3> overlay = new List<Vector3>(8);

        /// <summary>
        /// Copy of the previous build, kept only to detect whether a rebuild changed anything.
        /// </summary>
        private readonly List<Vector3> oldOverlay = new List<Vector3>(8);

        /// <summary>
        /// One entry per vehicle pair in the overlay, so Count equals the number of vehicles
        /// placed.
        /// </summary>
        [NotNull]
        public readonly List<Train.Vehicle> Prototypes = new List<Train.Vehicle>(4);

        /// <summary>
        /// Cursor that yields, for each vehicle in turn, its start point and then its end point.
        /// </summary>
        public class VehiclePoints
        {
            private readonly Train.Train train;

            private int vehicleIdx;

            private int vehiclePointIdx;

            public VehiclePoints(Train.Train train)
            {
                this.train = train;
            }

            public void Reset()
            {
                this.vehicleIdx = 0;
                this.vehiclePointIdx = 0;
            }

            public bool HasCurrent()
            {
                return this.vehicleIdx < this.train.Vehicles.Count;
            }

            /// <summary>
            /// Start goes to end of the same vehicle; end goes to the start of the next vehicle.
            /// </summary>
            public void MoveToNext()
            {
                if (this.vehiclePointIdx == 0)
                {
                    this.vehiclePointIdx++;
                }
                else
                {
                    this.vehicleIdx++;
                    this.vehiclePointIdx = 0;
                }
            }

            public Train.Vehicle VehicleType()
            {
                return this.train.Vehicles[this.vehicleIdx];
            }

            public bool IsStartPoint()
            {
                return vehiclePointIdx == 0;
            }

            /// <summary>
            /// Example: first node length 100, head position 30, piece length 10 gives vehicle 0 at
            /// 70 and 80 and vehicle 1 at 80 and 90, so neighbours share a distance.
            /// </summary>
            public float Distance()
            {
                return this.train.OccupiedNodes[0].Length - this.train.HeadPosition + (this.vehicleIdx + this.vehiclePointIdx) * TrainMetrics.PieceLength;
            }
        }

        /// <summary>
        /// Cursor over the polyline points of every Track among the occupied nodes, keeping the
        /// distance covered from the start of the first node. Non-track nodes add their length but
        /// yield no points.
        /// </summary>
        public class TrackPoints
        {
            private readonly Train.Train train;

            private int nodeIdx;

            private int pointIdx;

            [CanBeNull]
            private Track currentTrack;

            private Vector3? previousPoint;

            /// <summary>
            /// Set when a discontinuous connection lay between the previous track and the current
            /// one; cleared on the next move.
            /// </summary>
            private bool discontinuity;

            private bool iterationFinished;

            private bool reverseTrackPoints;
            private float currentDistance;
            private float previousDistance;

            public TrackPoints(Train.Train train)
            {
                this.train = train;
            }

            /// <summary>
            /// Must be called before use, since it picks the first track.
            /// </summary>
            public void Reset()
            {
                this.nodeIdx = -1;
                this.pointIdx = 0;
                this.previousDistance = 0;
                this.currentDistance = 0;
                this.iterationFinished = false;
                this.previousPoint = null;

                // Across a discontinuity the cursor stays on the first point with no previous one,
                // so Previous equals Current and the segment has zero length.
                if (this.NextTrack() && !this.discontinuity)
                {
                    this.MoveToNext();
                }
            }

            public bool HasCurrent()
            {
                return !iterationFinished;
            }

            public float CurrentDistance()
            {
                return this.currentDistance;
            }

            public float PreviousDistance()
            {
                return this.previousDistance;
            }

            /// <summary>
            /// Inside a track, distance grows by the straight length of the new segment. At a
            /// track's end the cursor jumps to point 0 of the next track, and the gap adds only the
            /// skipped nodes' lengths. When no track remains, iteration finishes with the last
            /// point as Previous.
            /// </summary>
            public void MoveToNext()
            {
                previousPoint = Current();
                previousDistance = currentDistance;
                this.pointIdx++;
                this.discontinuity = false;

                if (this.pointIdx < this.currentTrack.BoardTrack.TrackPoints.Count)
                {
                    this.currentDistance += (Current() - Previous()).magnitude;
                }
                else if (this.NextTrack())
                {
                    this.pointIdx = 0;
                }
            }

            private bool NextTrack()
            {
                bool nextTrackFound = false;
                for (int i = this.nodeIdx + 1; i < this.train.OccupiedNodes.Count; i++)
                {
                    Node node = this.train.OccupiedNodes[i];
                    if (node is Track)
                    {
                        this.nodeIdx = i;
                        this.currentTrack = (Track) node;
                        nextTrackFound = true;
                        break;
                    }

                    if (node is Connection connection && connection.Discontinuity)
                    {
                        this.discontinuity = true;
                    }

                    // Connections and other nodes between tracks still count towards distance.
                    this.currentDistance += node.Length;
                }

                if (!nextTrackFound)
                {
                    this.iterationFinished = true;
                    return false;
                }

                // The track is read from the end touching the preceding node (HeadsTowards for the
                // first node). Otherwise its points are walked backwards.
                Point previousPoint = (this.nodeIdx == 0 ? this.train.HeadsTowards : this.train.OccupiedNodes[this.nodeIdx - 1]) as Point;
                this.reverseTrackPoints = this.currentTrack.EndPoints[0] != previousPoint;

                return nextTrackFound;
            }

            public Vector3 Previous()
            {
                if (!this.previousPoint.HasValue)
                {
                    return Current();
                }

                return this.previousPoint.Value;
            }

            /// <summary>
            /// Example: five points, pointIdx 1, reversed gives index 3.
            /// </summary>
            public Vector3 Current()
            {
                List<Vector3> points = this.currentTrack.BoardTrack.TrackPoints;
                int pointIndex = this.reverseTrackPoints ? points.Count - this.pointIdx - 1 : this.pointIdx;

                return points[pointIndex];
            }

            public bool IsTrackSegmentContinuous()
            {
                return !this.discontinuity;
            }
        }

        private VehiclePoints vehiclePoints;

        private TrackPoints trackPoints;

        /// <summary>
        /// Must be set before ConstructTrainOverlay, which uses both cursors without a null check.
        /// </summary>
        public BoardTrain BoardTrain
        {
            set
            {
                this.vehiclePoints = new VehiclePoints(value.Train);
                this.trackPoints = new TrackPoints(value.Train);
            }
        }

        /// <summary>
        /// True once at least one full segment exists.
        /// </summary>
        public bool OnBoard
        {
            get
            {
                return this.overlay.Count > 1;
            }
        }

        public Vector3? Position { get; private set; }

        /// <summary>
        /// Direction of the first segment, falling back to Vector3.left when there is none.
        /// </summary>
        public Vector3 Heading
        {
            get
            {
                if (this.overlay.Count >= 2)
                {
                    return this.overlay[1] - this.overlay[0];
                }

                return Vector3.left;
            }
        }

        public int Count
        {
            get
            {
                return this.Prototypes.Count;
            }
        }

        /// <summary>
        /// Pairs are stored consecutively, so vehicle 2 uses indices 4 and 5.
        /// </summary>
        public Vector3 VehicleOverlayStart(int vehicleIdx)
        {
            return this.overlay[vehicleIdx * 2];
        }

        public Vector3 VehicleOverlayEnd(int vehicleIdx)
        {
            return this.overlay[vehicleIdx * 2 + 1];
        }

        public override string ToString()
        {
            return $"Overlay {Prototypes.GetType().Name}: [" + string.Join(", ", this.overlay.ToArray()) + "]";
        }

        /// <summary>
        /// Constructs the overlay as list of two endpoints for each train vehicle.
        ///
        /// Each pair of endpoints is defining the line within which the vehicle has to slot.
        /// The list is built by calculating points on the track according to <see cref="TrainMetrics.PieceLength"/>,
        /// starting from the back-most vehicle until the very front.
        /// 
        /// The overlay conveniently fits mesh corners, so the vehicle can be very easily
        /// shifted into place like so <code>vehicle.transform.position = start - position</code>.
        /// Negative logic is used to make it easier to spot mistakes.
        /// The vehicle transform and mesh origin are aligned on the center of the rail,
        /// so <see cref="BoardTrain"/> does not waste any time offseting things to sides.
        /// The only concern is the elevation above ground, so <see cref="BoardRail"/> is
        /// always keeping it up (together with <see cref="BoardTunnel"/>).
        /// </summary>
        /// <returns>whether the overlay changed</returns>
        public bool ConstructTrainOverlay()
        {
            oldOverlay.Clear();
            oldOverlay.AddRange(overlay);

            vehiclePoints.Reset();
            trackPoints.Reset();

            this.Prototypes.Clear();
            this.overlay.Clear();

            // True while the current vehicle's start fell on a discontinuous segment; if its end
            // does too, the whole vehicle is dropped.
            bool discarding = false;

            while (this.trackPoints.HasCurrent() && this.vehiclePoints.HasCurrent())
            {
                float vehiclePoint = this.vehiclePoints.Distance();
                float previousTrackPointDistance = this.trackPoints.PreviousDistance();
                float currentTrackPointDistance = this.trackPoints.CurrentDistance();

                if (vehiclePoint > currentTrackPointDistance /*
                    * Skip already passed track points
                    */)
                {
                    // When a vehicle end is pending while crossing a discontinuity, the track
                    // points on both sides and the current vehicle type are appended.
                    if (!this.trackPoints.IsTrackSegmentContinuous()
                        && !this.vehiclePoints.IsStartPoint()
                        && this.overlay.Last() != trackPoints.Current())
                    {
                        overlay.Add(trackPoints.Previous());
                        overlay.Add(trackPoints.Current());
                        Prototypes.Add(vehiclePoints.VehicleType());
                        discarding = false;
                    }

                    this.trackPoints.MoveToNext();
                    continue;
                }

                /*
                 * Calculate overlay points between two track points.
                 */

                Vector3 point;
                /*
                 * Point is in the middle of a segment we had to move forward
                 */
                if (this.trackPoints.IsTrackSegmentContinuous())
                {
                    // Example: previous point at 70, current at 85, vehicle point at 80 gives a
                    // point 10 units from previous towards current.
                    point = Vector3.MoveTowards(this.trackPoints.Previous(), this.trackPoints.Current(), vehiclePoint - previousTrackPointDistance);
                }
                else
                {
                    // On a jump, a start snaps to the far side and an end to the near side of the
                    // gap.
                    point = vehiclePoints.IsStartPoint() ? this.trackPoints.Current() : this.trackPoints.Previous();
                }

                overlay.Add(point);

                if (vehiclePoints.IsStartPoint())
                {
                    Prototypes.Add(vehiclePoints.VehicleType());
                    discarding = !this.trackPoints.IsTrackSegmentContinuous();
                }
                else
                {
                    discarding &= !this.trackPoints.IsTrackSegmentContinuous();

                    if (discarding)
                    {
                        Prototypes.RemoveAt(Prototypes.Count - 1);
                        // Removes this vehicle's start and end along with its type.
                        overlay.RemoveRange(overlay.Count - 2, 2);
                    }
                }

                this.vehiclePoints.MoveToNext();
            }

            /*
             * In case we have extra points, add one more overlay point at the max distance to train.
             */
            if (this.vehiclePoints.HasCurrent() && !this.vehiclePoints.IsStartPoint())
            {
                overlay.Add(trackPoints.Previous());
            }

            // Off board, Position keeps its old value. The result says whether the overlay was on
            // board before.
            if (!OnBoard)
            {
                return oldOverlay.Count > 1;
            }

            /*
             * Move the very first overlay point to the origin,
             * offsetting all the other points as well.
             */
            Vector3 start = overlay[0];
            Position = start;

            // Both lists are relative to their first point, so moving the whole train without
            // changing its shape reports no change; only Position moves.
            bool changed = oldOverlay.Count != overlay.Count;

            for (int i = 0; i < overlay.Count; i++)
            {
                this.overlay[i] -= start;
                if (!changed && overlay[i] != oldOverlay[i])
                {
                    changed = true;
                }
            }

            return changed;
        }
    }
}
