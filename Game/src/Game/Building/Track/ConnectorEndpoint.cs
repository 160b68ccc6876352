/*
 * Models the endpoint where a connector is placed on a grid cell. The track builder supplies the
 * possible directions for the cell, and an empty set marks the endpoint as impossible, with a
 * localized message. A single forced direction can override the default, and searches then use
 * only that one. Moving to a new cell drops the forced direction and recomputes the directions and
 * whether a board node lies there. Selecting blocks mouse zooming on the board camera until
 * Deselect or Clear runs.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.Connector;
using Game.Context;
using UnityEngine;
using Utils;
using static Game.Board.GameBoard;

namespace Game.Building.Track
{
    public class ConnectorEndpoint : IConstructionEndpoint, ISearchEndpoint
    {
        private readonly TrackBuilder trackBuilder;

        public Vector3 WorldPosition => GridCell.WorldPosition;

        public bool IsModificationPossible { get; set; }
        public CachedLocalizedString Message { get; set; }
        public bool IsHidden { get; set; }
        public bool IsCleared { get; private set; }
        public GridCell GridCell { get; private set; }
        public GridDirection DefaultDirection { get; set; }

        public List<GridDirection> PossibleDirections { get; } = new();

        private readonly List<GridDirection> forcedDirections = new();

        /// <summary>
        /// Backed by a list so that SearchDirections can return it directly; it holds at most one
        /// direction, and assigning null empties it.
        /// </summary>
        private GridDirection ForcedDirection
        {
            get => forcedDirections.FirstOrDefault();
            set
            {
                forcedDirections.Clear();
                if(value != null) forcedDirections.Add(value);
            }
        }

        /// <summary>
        /// Example: with a forced direction, a search checks only that one entry even when several
        /// directions are possible.
        /// </summary>
        public List<GridDirection> SearchDirections => IsDirectionForced ? forcedDirections : PossibleDirections;

        public GridDirection CurrentDirection => IsDirectionForced ? ForcedDirection : DefaultDirection;

        public event DirectionChangedHandler DirectionChanged;
        public delegate void DirectionChangedHandler();

        public event SelectionHandler Selected;
        public delegate void SelectionHandler();

        public bool IsSelected { get; private set; }

        public bool IsDirectionForced => ForcedDirection != null;

        public bool HasConnector { get; set; }

        public bool IsOnNode { get; private set; }

        public ConnectorEndpoint(TrackBuilder trackBuilder, GridCell gridCell)
        {
            this.trackBuilder = trackBuilder;
            GridCell = gridCell;
            UpdatePossibleDirections();
            // Records whether a board node already occupies the cell's point.
            IsOnNode = Ctx.Deps.GameBoard.GetObject<BoardNode>(gridCell.GetPoint()) != null;
        }

        public void MoveTo(GridCell gridCell)
        {
            // Moving to the same cell returns early, so a forced direction survives; any real move
            // clears it, because it was chosen for the previous cell.
            if (GridCell.Equals(gridCell)) return;

            GridCell = gridCell;
            ForcedDirection = null;
            UpdatePossibleDirections();
            IsOnNode = Ctx.Deps.GameBoard.GetObject<BoardNode>(gridCell.GetPoint()) != null;
        }

        public void Select()
        {
            // An endpoint with no default direction cannot be selected, and Selected is not
            // raised.
            if (DefaultDirection == null) return;
            IsSelected = true;
            Selected?.Invoke();
            Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = true;
        }

        public void Deselect() {
            IsSelected = false;
            Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = false;
        }

        private void UpdatePossibleDirections()
        {
            PossibleDirections.Clear();
            foreach (var direction in trackBuilder.PossibleConnectorEndpointDirections(GridCell))
            {
                PossibleDirections.Add(direction);
            }

            // Zero possible directions make the endpoint invalid and set the connection-impossible
            // message; any direction clears the message.
            IsModificationPossible = PossibleDirections.Count > 0;
            Message = IsModificationPossible ? null : Ctx.Deps.LocalizationController.LsConnectionImpossible;
        }

        /// <summary>
        /// Takes over the validity and message of the ghost endpoint on the same cell and hides
        /// that ghost, so only this endpoint is shown there; it does nothing if there is no ghost.
        /// </summary>
        public void PrioritizeOver(Ghosts ghosts)
        {
            var endpoint = ghosts.GetEndpointAt(GridCell);
            if (endpoint == null) return;

            IsModificationPossible = endpoint.IsModificationPossible;
            Message = endpoint.Message;
            endpoint.IsHidden = true;
        }

        /// <summary>
        /// Deselecting first restores mouse zooming before the endpoint is marked cleared.
        /// </summary>
        public void Clear()
        {
            if (IsSelected)
            {
                Deselect();
            }

            IsCleared = true;
        }
    }
}
