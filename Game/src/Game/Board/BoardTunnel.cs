/*
 * Shows a tunnel on the board: it places the view at the tunnel's first end point, draws a dotted
 * connector through the bend points, and sets its depth from the visual and allocation state. The
 * count of trains inside the tunnel is shown on the tag of every portal through a small wrapper
 * returned by Tag, and Refresh also refreshes each portal. Its pointer handlers do nothing and its
 * bounds are the default value. Clear destroys the connector once, guarded by IsCleared.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Game.Board
{
    public class BoardTunnel : BoardConnection
    {
        public DottedLineRenderer PortalsConnector;

        public override Vector3 PlacingOffset => new(0, 0, -0.15f);

        private Train.Train lastSelectedTrain;

        /// <summary>
        /// Reinterprets the base class's node as a Tunnel; Refresh exits if it is null.
        /// </summary>
        private Tunnel Tunnel => (Tunnel) Node;

        public void InitTunnel()
        {
            // Sets the position from the first end grid point, then runs the shared placing logic,
            // which also builds the connector.
            transform.localPosition = GameBoard.ScalePoint(Tunnel.EndPointGridPoints.First(), -1);
            OnPlaced();
        }

        public override void OnPlaced()
        {
            base.OnPlaced();

            UpdateConnector(Tunnel.BendingGridPoints);
        }

        public void UpdateConnector(List<Vector2> bendingGridPoints)
        {
            // Each bend point is converted to board space with ScalePoint before being handed to
            // the dotted line.
            var positions = bendingGridPoints.Select(gridPoint => GameBoard.ScalePoint(gridPoint, 0.15f)).ToArray();
            PortalsConnector.UpdatePositions(positions);
        }


        public override void Refresh()
        {
            if (Tunnel == null)
            {
                return;
            }

            // During buy states the tag is left untouched, so the train count does not replace
            // what those states show.
            if (State is not (VisualState.HighlightedForBuy or VisualState.PossibleToBuy))
            {
                if (Tunnel.Trains.Count > 0)
                {
                    Tag.Show();
                    // For example, three trains in the tunnel show "3" on every portal's tag.
                    Tag.SetText($"{Tunnel.Trains.Count}");
                }
                else
                {
                    Tag.Hide();
                }
            }

            foreach (var tunnelPortal in Tunnel.TunnelPortals)
            {
                tunnelPortal.BoardTunnelPortal.Refresh();
            }

            // Multiplying a Unity Color by 0.7 scales all four channels, alpha included, so the
            // connector is darker and more transparent than the speed colour.
            PortalsConnector.SetColor(GetBySpeedColor() * 0.7f);

            // Checked in priority order: selection highlight 0.1, then buy or route states or an
            // allocated, occupied or shunting tunnel 0.05, then an inactive tunnel -0.1, and
            // otherwise 0.
            if (State is VisualState.HighlightedForSelection)
            {
                SetElevation(0.1f);
            }
            else if (State is VisualState.PossibleToBuy or VisualState.PossibleRouteDestination ||
                     Tunnel.AllocationState is Railroad.Node.State.Allocated or
                         Railroad.Node.State.Occupied or
                         Railroad.Node.State.Shunting)
            {
                SetElevation(0.05f);
            }
            else if (!Tunnel.Active)
            {
                SetElevation(-0.1f);
            }
            else
            {
                SetElevation(0f);
            }
        }

        public override Vector2 GetGridPoint()
        {
            return Tunnel.TunnelPortals.First().GridPoint;
        }

        /// <summary>
        /// Each access makes a new wrapper; it holds only the tunnel, so no state is lost between
        /// calls.
        /// </summary>
        public override Tag Tag => new TwoTags(Tunnel);

        public bool PortalsConnectorVisible
        {
            set => PortalsConnector.gameObject.SetActive(value);
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
        }


        private void SetElevation(float elevation)
        {
            var pos = transform.localPosition;
            // Elevation is stored as negative z, so an elevation of 0.1 gives z -0.1 and -0.1
            // gives z 0.1.
            pos.z = -elevation;
            transform.localPosition = pos;
        }

        public override void Clear()
        {
            // Prevents a second Clear from destroying the connector again.
            if (IsCleared) return;

            Destroy(PortalsConnector.gameObject);
            base.Clear();
        }

        public override Bounds GetBounds()
        {
            return default;
        }

        public static int GeometricLength(IEnumerable<Vector2> gridPoints)
        {
            // The grid points are turned into board space before the polyline length is measured
            // and passed to MathUtils.Ceiling with 10.
            return MathUtils.Ceiling(
                MathUtils.Length(gridPoints.Select(point => GameBoard.ScalePoint(point)).ToArray()), 10);
        }
        
        /// <summary>
        /// Fans every tag call out to the tags of all of the tunnel's portals, so code written for
        /// one tag updates them all.
        /// </summary>
        private class TwoTags : Hud.Tag
        {
            private readonly Tunnel tunnel;

            public TwoTags(Tunnel tunnel)
            {
                this.tunnel = tunnel;
            }


            public void Show()
            {
                DoForTunnelPortalsTags(tag => tag.Show());
            }

            public void SetText(string standardLabel,
                string onHoverLabel = null)
            {
                DoForTunnelPortalsTags(tag => tag.SetText(standardLabel, onHoverLabel));
            }

            public void Hide()
            {
                DoForTunnelPortalsTags(tag => tag.Hide());
            }

            public void OnPointerEnter()
            {
                DoForTunnelPortalsTags(tag => tag.OnPointerEnter());
            }

            public void OnPointerExit()
            {
                DoForTunnelPortalsTags(tag => tag.OnPointerExit());
            }

            private void DoForTunnelPortalsTags(System.Action<Hud.Tag> func)
            {
                foreach (var tunnelPortal in tunnel.TunnelPortals)
                {
                    func.Invoke(tunnelPortal.BoardTunnelPortal.Tag);
                }
            }
        }
    }
}
