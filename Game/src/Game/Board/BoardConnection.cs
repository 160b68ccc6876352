/*
 * Shared base for board views of railroad connections. It ties a board node to its Connection
 * model, drives the optional Tag, and handles hover for route picking, secondary-click
 * deallocation and buy or upgrade labels. Hovering in the route-destination state preselects the
 * connection with the routing controller, and leaving clears it with null. Overlay is a static
 * helper that cuts a sub-path of a given offset and length out of a polyline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Hud;
using Game.Hud.ContextActions;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Game.Board
{
    public abstract class BoardConnection : BoardNode
    {
        public Railroad.Connection Connection => (Railroad.Connection) Node;

        public virtual Tag Tag => null;

        /// <summary>
        /// Selection works only while the precision key is held.
        /// </summary>
        protected override bool CanBeSelected => Ctx.Deps.InputController.PrecissionKeyPressed();

        /// <summary>
        /// The colour is indexed by the connection's speed level, using index 0 when no connection
        /// is bound.
        /// </summary>
        public override Color GetBySpeedColor() => Colors.SpeedColors[Connection?.MaxSpeedIdx ?? 0];

        public override void Deselect()
        {
            Tag?.Hide();
            StopParticles();
            base.Deselect();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            Tag?.OnPointerEnter();

            if (State == VisualState.HighlightedForRouteDestination)
            {
                Ctx.Deps.RoutingController.ConnectionPreselectedForRoute(Connection);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (State == VisualState.HighlightedForRouteDestination)
            {
                Ctx.Deps.RoutingController.ConnectionPreselectedForRoute(null);
            }

            base.OnPointerExit(eventData);
            Tag?.OnPointerExit();
        }

        public override bool OnSecondaryAction()
        {
            if (base.OnSecondaryAction())
            {
                return true;
            }

            var connection = Connection;

            // A free connection falls through to other handlers. Any other state returns true,
            // whether the connection was deallocated or blocked with a locked message and click
            // sound.
            if (connection.AllocationState == Railroad.Node.State.Free)
            {
                return false;
            }

            if (connection.CanDeallocate())
            {
                connection.Deallocate();
            }
            else
            {
                ScrollText.ShowText(
                    Ctx.Deps.LocalizationController.Locked,
                    Ctx.Deps.InputController.GetInteractionPositionInWorldPoint(),
                    ScrollText.Type.Default);

                RuntimeManager.PlayOneShot(LockedClick, transform.position);
            }

            return true;
        }

        public void DisplayBuyingPossible(string standardLabel, string onHoverLabel)
        {
            Tag?.Show();
            Tag?.SetText(standardLabel, onHoverLabel);
            PossibleToBuy();
        }

        public override void PossibleToBuy()
        {
            // The state is set before the base runs, so base logic sees PossibleToBuy.
            State = VisualState.PossibleToBuy;
            base.PossibleToBuy();
        }

        public void DisplayPossibleUpgrade()
        {
            // Without game controllers the tag is hidden.
            if (GameControllers != null)
            {
                Tag?.Show();
                // The label reads "upgrade cost / downgrade reward". The cost is negated so it
                // formats as a balance decrease. Either side shows x when the connection can't be
                // upgraded, or when it is already at speed level 0.
                var upgradeCost = Connection.Upgradable
                    ? Utils.FormattingUtils.FormatBalanceChange(-GameControllers.Wallet.ConnectionUpgradeCost(Connection))
                    : "x";
                string downgradeReward = Connection.MaxSpeedIdx > 0 ? Utils.FormattingUtils.FormatBalanceChange(GameControllers.Wallet.ConnectionDowngradeReward(Connection)): "x";
                Tag?.SetText(
                    upgradeCost + " / " + downgradeReward,
                    null);
            }
            else
            {
                Tag?.Hide();
            }
        }

        /// <summary>
        /// Walks the polyline, skips offset units of length, then collects points until length
        /// units are covered, and lifts every result point by TrainMetrics.Elevator. For points at
        /// x 0, 10 and 20 with offset 5 and length 10: the first segment starts at x 5 and adds x
        /// 10 with 5 length left, and the second segment ends at x 15, giving 5, 10, 15. Null input
        /// gives null. Fewer than two points, or an offset past the end, give an empty list.
        /// </summary>
        public static List<Vector3> Overlay(List<Vector3> points, float offset, float length)
        {
            float remainingOffset = offset;
            float remainingLength = length;
            if (points == null)
            {
                return null;
            }

            List<Vector3> result = new List<Vector3>();
            bool started = false;
            for (int index = 1; index < points.Count; ++index)
            {
                Vector3 from = points[index - 1];
                Vector3 to = points[index];
                float magnitude = (to - from).magnitude;
                if (!started)
                {
                    // An offset that ends exactly on a vertex starts the sub-path at that vertex
                    // and moves on to the next segment.
                    if (remainingOffset == magnitude)
                    {
                        result.Add(to);
                        started = true;
                        remainingOffset = 0;
                        continue;
                    }

                    if (remainingOffset < magnitude)
                    {
                        Vector3 start = Vector3.MoveTowards(from, to, remainingOffset);
                        result.Add(start);
                        started = true;
                        // The rest of this segment counts toward the length, and remainingOffset
                        // drops to zero below.
                        from = start;
                        magnitude = (to - from).magnitude;
                    }

                    remainingOffset -= magnitude;
                }

                if (started)
                {
                    // A length that ends exactly on a vertex closes the sub-path there.
                    if (remainingLength == magnitude)
                    {
                        result.Add(to);
                        break;
                    }

                    if (remainingLength < magnitude)
                    {
                        Vector3 end = Vector3.MoveTowards(from, to, remainingLength);
                        result.Add(end);
                        break;
                    }

                    result.Add(to);
                    remainingLength -= magnitude;
                }
            }

            result = result
                .Select(point => point + TrainMetrics.Elevator).ToList();

            return result;
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();

            if (Connection == null)
            {
                return;
            }
            
            _ = Connection.Active;
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();
            // Leaving build mode also hides the tag and stops particles through Deselect.
            Deselect();
        }

        public abstract Vector2 GetGridPoint();
    }
}
