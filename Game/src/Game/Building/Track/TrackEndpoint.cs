using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Game.Building.Track
{
    /// <summary>
    /// Represents various controls and internal state of a single track endpoint.
    /// </summary>
    public abstract class TrackEndpoint : IConstructionEndpoint
    {
        /// <summary>
        /// A missing node counts as permitting construction, so an endpoint on empty ground is
        /// limited only by topology.
        /// </summary>
        private bool ExpandedNodeNullOrPermitsConstruction =>
            expandedNode == null || expandedNode.StatePermitsConstruction;

        public bool IsModificationPossibleByTopology { get; protected set; }
        protected Node expandedNode;

        protected CachedLocalizedString topologyMessage;

        protected TrackEndpoint(GridCell gridCell)
        {
            GridCell = gridCell;
        }

        public void MoveTo(GridCell gridCell)
        {
            GridCell = gridCell;
            EvaluateTopology();
        }

        protected abstract void EvaluateTopology();

        /// <summary>
        /// Finds the node an endpoint at this cell would attach to: a point object first, then a
        /// track, preferring forTrack, then an auto block.
        /// </summary>
        public Node ExpandedNode(Railroad.Track forTrack = null)
        {
            var point = GridCell.GetPoint();

            var boardPoint = Ctx.Deps.GameBoard.GetObject<BoardPoint>(point)?.Node as Point;
            switch (boardPoint)
            {
                case Switch:
                    return boardPoint;
                // An accessory on a track with no connection resolves to its owner; one on the end
                // cell of its owner's connection resolves to that connection.
                case TrackAccessory {BelongsTo.Connection: null} accessory:
                    return accessory.BelongsTo;
                case TrackAccessory accessory when accessory.BelongsTo.Connection
                    .EndPointGridPoints.Contains(accessory.GridPoint):
                    return accessory.BelongsTo.Connection;
                case null:
                    break;
                default:
                    return boardPoint;
            }

            var track = Ctx.Deps.GameBoard.GetObject<Board.BoardTrack>(point, forTrack?.BoardTrack)?.Track;
            var autoBlock = Ctx.Deps.GameBoard.GetObject<Board.BoardAutoBlock>(point)?.AutoBlock;
            Connection expandedConnection = track;
            expandedConnection ??= autoBlock;

            if (expandedConnection == null)
            {
                return null;
            }

            // On a connection endpoint the endpoint node is returned; mid-track it is the track
            // itself, which is null if only an auto block was found.
            return expandedConnection.EndPointGridPoints.Contains(point) ? expandedConnection.EndPointAt(point) : track;
        }

        public Vector3 WorldPosition => GridCell.WorldPosition;
        public bool IsModificationPossible => IsModificationPossibleByTopology && ExpandedNodeNullOrPermitsConstruction;

        /// <summary>
        /// The topology message takes precedence over the allocation-state message.
        /// </summary>
        public CachedLocalizedString Message =>
            !IsModificationPossibleByTopology
                ? topologyMessage
                : !ExpandedNodeNullOrPermitsConstruction
                    ? Ctx.Deps.LocalizationController.UnsuitableAllocationStateMessage
                    : null;

        /// <summary>
        /// Hides any visuals of this endpoint built so far. Nothing changes in the model. It is still used as usual.
        /// </summary>
        public bool IsHidden { get; set; } = false;

        /// <summary>
        /// Hides any visuals of this endpoint built so far and prevents all further elocations.
        /// Nothing changes in the model. It is still used as usual.
        /// When this is disabled, it is expected to be destroyed.
        /// </summary>
        public bool IsCleared { get; private set; } = false;

        /// <summary>
        /// These members are not supported for track endpoints and throw if read.
        /// </summary>
        public List<GridDirection> PossibleDirections => throw new System.NotSupportedException();
        protected GridCell GridCell { get; private set; }
        public GridDirection CurrentDirection => throw new System.NotSupportedException();
        public bool IsDirectionForced => throw new System.NotSupportedException();
        public bool HasConnector => true;

        /// <summary>
        /// Causes this endpoint to discard all visuals that exist for it and makes it inactive.
        /// The endpoint may have already discarded the visuals if it's hidden.
        /// </summary>
        public void Clear()
        {
            IsCleared = true;
        }
    }
}
