using System.Linq;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Track
{
    using AutoBlock = Game.Railroad.AutoBlock;

    /// <summary>
    /// Endpoint of a track being built; it decides how the new track attaches to the existing node.
    /// </summary>
    public class BuiltTrackEndpoint : TrackEndpoint
    {
        private readonly TrackBuilder trackBuilder;
        private bool trivialSwitchNeeded;

        /// <summary>
        /// Non-null only when the endpoint is at the end of an existing track.
        /// </summary>
        private Railroad.Track JoinedTrack =>
            expandedNode is TrackEnd end
                ? end.Track
                : null;

        /// <summary>
        /// The switch at this cell, or the switch at the far end of the joined track.
        /// </summary>
        private Railroad.Switch AffectedSwitch =>
            expandedNode is Railroad.Switch sw
                ? sw
                : expandedNode is TrackEnd end
                    ? end.Track?.OppositePoint(end) as Railroad.Switch
                    : null;

        public BuiltTrackEndpoint(TrackBuilder trackBuilder, GridCell gridCell)
            : base(gridCell)
        {
            this.trackBuilder = trackBuilder;
            EvaluateTopology();
        }

        protected override void EvaluateTopology()
        {
            IsModificationPossibleByTopology = true;
            topologyMessage = null;

            expandedNode = ExpandedNode();

            // Only the layout is checked here; speed, inventory and loop checks need the other
            // endpoint and run in EvaluateLoop.
            if (!ModificationPossibleByLayout())
            {
                topologyMessage = Ctx.Deps.LocalizationController.LsConnectionImpossible;
                IsModificationPossibleByTopology = false;
                return;
            }
        }

        /// <summary>
        /// Evaluate if construction is possible considering the neighbouring elements regardless of their connections
        /// </summary>
        /// <returns>true if construction possible else false</returns>
        private bool ModificationPossibleByLayout() {
            switch (expandedNode) {
                case null:
                case Railroad.Switch _:
                    return true;
                // A container that already carries a connection cannot be joined.
                case TrackAccessoryContainer {Connection: not null} _:
                    return false;
                case CoachYardEntry coachYardEntry:
                    // A coach yard entry takes at most one track.
                    return !coachYardEntry.Connections.OfType<Railroad.Track>().Any();
                case Point point:
                    // A point with two connections is full; joining a third needs a switch, which
                    // points do not become here.
                    return point.Connections.Count < 2;
                case Railroad.Track track:
                    // Platform tracks cannot be split by a new connection.
                    return !track.IsAssignedAsPlatform;
                default:
                    return false;
            }
        }
        
        private bool SpeedMismatch(int trackSpeedIdx)
        {
            if (JoinedTrack == null) return false;
            return JoinedTrack.MaxSpeedIdx != trackSpeedIdx;
        }

        private bool IsPlatform()
        {
            if (JoinedTrack == null) return false;
            return JoinedTrack.IsAssignedAsPlatform;
        }

        /// <summary>
        /// Evaluates if track inside and future track inside inventory will match
        /// </summary>
        /// <returns>true if track inside and future track inside inventory mismatch else false</returns>
        private bool InventoryMismatch()
        {
            if (expandedNode is TrackEnd end)
            {
                // Also true when BuiltFromInventory is null.
                return end.Track.BuiltFromInventory != true;
            }
            return false;
        }

        /// <summary>
        /// Must be called before ConnectTrack, because it sets the switch decision that
        /// ConnectTrack uses.
        /// </summary>
        public void EvaluateLoop(TrackEndpoint other)
        {
            var otherTrackEndpoint = (BuiltTrackEndpoint) other;

            trivialSwitchNeeded = TrivialSwitchNeeded(otherTrackEndpoint);
        }

        /// <summary>
        /// Determines if the new track would form a direct loop with the destination track.
        /// </summary>
        private bool WouldPlainLoop(BuiltTrackEndpoint destination)
        {
            return JoinedTrack != null && JoinedTrack == destination.JoinedTrack;
        }

        /// <summary>
        /// Determines if the new track would form a switch directly connected to the destination.
        /// </summary>
        private bool WouldSwitchLoop(BuiltTrackEndpoint destination)
        {
            if (AffectedSwitch != null && AffectedSwitch == destination.AffectedSwitch) return true;

            // Covers the new track ending on the middle of the track that the other end joins.
            if (ExpandedNode() is Railroad.Track track && track == destination.JoinedTrack) return true;
            if (destination.ExpandedNode() is Railroad.Track otherTrack && otherTrack == JoinedTrack) return true;

            return false;
        }

        /// <summary>
        /// A switch is needed when plain joining would merge tracks with different speeds,
        /// inventory origin, platform status or an autoblock, or would close a track onto itself.
        /// </summary>
        private bool TrivialSwitchNeeded(BuiltTrackEndpoint otherTrackEndpoint)
        {
            if (SpeedMismatch(trackBuilder.TrackSpeedIdx)) return true;

            if (Ctx.Deps.ConstructionController.IsBuildingFromInventory() && InventoryMismatch()) return true;

            if (IsPlatform()) return true;

            if (expandedNode is TrackEnd end && end.Connections.First() is AutoBlock) return true;

            if (WouldPlainLoop(otherTrackEndpoint)) return true;

            if (!WouldSwitchLoop(otherTrackEndpoint)) return false;

            // If neither end wants a trivial switch, but both houses a switch, it is ok
            if (expandedNode is not TrackEnd) return false;
            if (otherTrackEndpoint.trivialSwitchNeeded) return false;

            return true;
        }

        public Railroad.Track ConnectTrack(Railroad.Track track)
        {
            Vector2 point = GridCell.GetPoint();
            // Re-resolved with the new track, since the board may have changed since the topology
            // check.
            expandedNode = ExpandedNode(track);
            // Post-check: when the expanded node is a track, split it and create a switch. This
            // can happen in inventory mode or if the endpoint is a platform with differing speeds.
            Node node =
                expandedNode switch
                {
                    TrackEnd trackEnd when trivialSwitchNeeded => Ctx.Deps.GameBoard.CreateSwitch(trackEnd),
                    TrackEnd trackEnd => trackEnd.Track, // When joining to a platform
                    Point switchPoint => switchPoint,
                    Railroad.Track connection => Ctx.Deps.GameBoard.SplitTrackWithSwitch(point, connection),
                    _ => Ctx.Deps.GameBoard.CreateTrackEnd(point)
                };

            if (node is Railroad.Track nodeTrack)
            {
                // JoinTracks returns the merged track, which replaces the passed track for the
                // caller.
                return Ctx.Deps.GameBoard.JoinTracks(nodeTrack.BoardTrack, track.BoardTrack, GridCell.GetPoint());
            }

            // Node is a Point here, because every other case returned a Track.
            Node.Connect(node as Point, track);
            return track;
        }
    }
}
