/*
 * Base for the two ends of a wall under construction. MoveTo replaces the grid cell and then calls
 * the subclass's EvaluateTopology, which sets IsModificationPossibleByTopology and
 * topologyMessage. IsModificationPossible and Message simply expose those two values.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using UnityEngine;
using Utils;

namespace Game.Building.Wall
{
    public abstract class WallEndpoint : IConstructionEndpoint
    {
        protected CachedLocalizedString topologyMessage;

        protected WallEndpoint(GridCell gridCell)
        {
            GridCell = gridCell;
        }

        public bool IsHidden { get; set; }
        public bool IsCleared { get; private set; }
        public List<GridDirection> PossibleDirections => throw new NotImplementedException();
        public GridDirection CurrentDirection => throw new NotImplementedException();
        public bool IsDirectionForced => throw new NotImplementedException();

        /// <summary>
        /// HasConnector is always true for wall endpoints.
        /// </summary>
        public bool HasConnector => true;
        public Vector3 WorldPosition => GridCell.WorldPosition;
        public bool IsModificationPossible => IsModificationPossibleByTopology;
        public CachedLocalizedString Message => topologyMessage;

        protected GridCell GridCell { get; private set; }
        public bool IsModificationPossibleByTopology { get; protected set; }

        public void MoveTo(GridCell gridCell)
        {
            GridCell = gridCell;
            // Runs after the cell is replaced, so subclasses evaluate the new cell.
            EvaluateTopology();
        }

        public void Clear()
        {
            // Only sets the flag; the cell and the message stay as they were.
            IsCleared = true;
        }

        protected abstract void EvaluateTopology();
    }
}
