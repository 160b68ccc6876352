/*
 * Movable endpoint for building wall connectors. It holds a grid cell, the out-directions
 * WallBuilder allows there, an optional forced direction and a selection state. MoveTo recomputes
 * the directions and whether a board node sits on the cell, and drops any forced direction.
 * PrioritizeOver copies the status of the ghost at the same cell and hides that ghost. Selecting
 * blocks mouse zooming on the board camera, and Deselect or Clear releases it.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building.Wall
{
    public class ConnectorEndpoint : Game.Building.Connector.IConstructionEndpoint, Game.Building.Connector.ISearchEndpoint
    {
        private readonly WallBuilder wallBuilder;
        /// <summary>
        /// Holds at most one direction, written through ForcedDirection; it is kept as a list so
        /// SearchDirections can return it directly.
        /// </summary>
        private readonly List<GridDirection> forcedDirections = new();

        public delegate void DirectionChangedHandler();

        public event DirectionChangedHandler? DirectionChanged;

        public delegate void SelectionHandler();

        public event SelectionHandler? Selected;

        public List<GridDirection> PossibleDirections { get; } = new();

        public Vector3 WorldPosition => GridCell.WorldPosition;

        public bool IsModificationPossible { get; set; }

        public CachedLocalizedString? Message { get; set; }

        public bool IsHidden { get; set; }

        public bool IsCleared { get; private set; }

        public GridCell? GridCell { get; private set; }

        public GridDirection? DefaultDirection { get; set; }

        private GridDirection? ForcedDirection
        {
            get => forcedDirections.FirstOrDefault();
            set
            {
                forcedDirections.Clear();
                if (value != null)
                    forcedDirections.Add(value);
            }
        }

        /// <summary>
        /// A forced direction narrows the search to that single entry; otherwise every possible
        /// direction is searched.
        /// </summary>
        public List<GridDirection> SearchDirections => IsDirectionForced ? forcedDirections : PossibleDirections;

        public GridDirection? CurrentDirection => IsDirectionForced ? ForcedDirection : DefaultDirection;

        public bool IsSelected { get; private set; }

        public bool IsDirectionForced => ForcedDirection != null;

        public bool HasConnector { get; set; }

        public bool IsOnNode { get; private set; }

        public ConnectorEndpoint(WallBuilder wallBuilder, GridCell gridCell)
        {
            this.wallBuilder = wallBuilder;
            GridCell = gridCell;
            UpdatePossibleDirections();
            IsOnNode = Ctx.Deps.GameBoard.GetObject<BoardNode>(gridCell.GetPoint()) != null;
        }

        public void MoveTo(GridCell gridCell)
        {
            // Moving to the same cell does nothing, so a forced direction is kept.
            if (GridCell!.Equals(gridCell)) return;
            GridCell = gridCell;
            ForcedDirection = null;
            UpdatePossibleDirections();
            IsOnNode = Ctx.Deps.GameBoard.GetObject<BoardNode>(gridCell.GetPoint()) != null;
        }

        public void Select()
        {
            // Without a default direction the endpoint cannot be selected: no event is raised and
            // zooming stays unblocked.
            if (DefaultDirection == null) return;
            IsSelected = true;
            Selected?.Invoke();
            Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = true;
        }

        public void Deselect()
        {
            IsSelected = false;
            Ctx.Deps.CameraController.BoardCamera.MouseZoomingBlocked = false;
        }

        private void UpdatePossibleDirections()
        {
            PossibleDirections.Clear();
            foreach (var direction in wallBuilder.PossibleOutConnectorDirections(GridCell!))
                PossibleDirections.Add(direction);
            // An empty direction list marks the endpoint as impossible and sets the
            // connection-impossible message.
            IsModificationPossible = PossibleDirections.Count > 0;
            Message = IsModificationPossible ? null : Ctx.Deps.LocalizationController.LsConnectionImpossible;
        }

        public void PrioritizeOver(Ghosts ghosts)
        {
            var ghost = ghosts.GetEndpointAt(GridCell);
            if (ghost == null) return;
            // The ghost's values override the ones UpdatePossibleDirections set.
            IsModificationPossible = ghost.IsModificationPossible;
            Message = ghost.Message;
            ghost.IsHidden = true;
        }

        public void Clear()
        {
            // Deselects first so the zoom block is released before the endpoint is marked cleared.
            if (IsSelected) Deselect();
            IsCleared = true;
        }
    }
}
