/*
 * Removes a tunnel and both of its portals from the board, and works out whether removal is
 * allowed and what it pays back. Reevaluate adds allocation checks to the base checks.
 * PerformBulldozing deallocates an allocated tunnel first, then removes the tunnel and its entry
 * portals through the shared connection-removal routine. The refund is the tunnel's length-based
 * price plus the speed-change balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using Utils;

namespace Game.Building.Tunnel
{
    public class TunnelBulldozer : ConnectionBulldozer<BoardTunnelPortal, TunnelItem>
    {
        protected override Railroad.Connection Connection => Tunnel;
        protected override Vector2 GridPoint => Ctx.Deps.ConstructionController.GridPoint;

        private Railroad.Tunnel Tunnel => (ModelObject as TunnelPortal)?.Tunnel;

        protected override void PerformBulldozing() {
            // Deallocation happens before removal so the tunnel does not stay allocated once it is
            // gone.
            if (Tunnel.AllocationState == Node.State.Allocated) {
                Tunnel.Deallocate();
            }
            RemoveConnectionWithEntryPoints<Railroad.Tunnel, TunnelPortal>(
                cell => cell.GetBoardTunnelPortal().TunnelPortal,
                tunnel => {
                    // The bulldozing animation is played on the portal at the far end.
                    PlayBulldozeAnimationForSecondPortal(tunnel);
                    Ctx.Deps.GameBoard.RemoveTunnel(tunnel);
                },
                tunnelPortal => Ctx.Deps.GameBoard.RemoveTunnelPortal(tunnelPortal)
            );
        }

        public override void Reevaluate() {
            base.Reevaluate();

            // Neighbours are the other connections at both ends of the tunnel. Bulldozing is
            // blocked if the tunnel or any of them is occupied.
            var neighbours = Tunnel.EndPoints.SelectMany(e => e.Connections).Where(c => c != Tunnel).ToList();
            if (Tunnel.AllocationState == Node.State.Occupied || neighbours.Any(c => c.AllocationState == Node.State.Occupied)) {
                canBulldoze = false;
                cantBulldozeMessage = UnsuitableAllocationStateMessage;
            }
            // An allocated tunnel is also blocked when it cannot be deallocated, so
            // PerformBulldozing never meets that case.
            if (Tunnel.AllocationState == Node.State.Allocated && Tunnel.CanDeallocate() == false) {
                canBulldoze = false;
                cantBulldozeMessage = UnsuitableAllocationStateMessage;
            }
        }

        public override IList<Tuple<IBuildingItem, int>> ItemsToRefund => null;

        public override bool AmendsBuilding(IBuildingItem buildingItem) {
            return buildingItem is TunnelItem;
        }

        /// <summary>
        /// Anything other than a tunnel refunds 0; a tunnel of length 10 gives Price(10) plus its
        /// balance for a speed change to index 0.
        /// </summary>
        public override int? AmountToRefund =>
            Connection is Railroad.Tunnel tunnel
                ? GetBuildingItem().Price(tunnel.Length) + CurrencyWallet.ConnectionSpeedChangeBalance(tunnel, 0)
                : 0;

        /// <summary>
        /// The upgrade cost is negated so that it is charged, while the downgrade reward is
        /// credited as it is.
        /// </summary>
        protected override BalanceChange SpeedUpgradeBalanceChange => new BalanceChange(-Ctx.Deps.GameControllers.Wallet.ConnectionUpgradeCost(Connection));

        protected override BalanceChange SpeedDowngradeBalanceChange => new BalanceChange(Ctx.Deps.GameControllers.Wallet.ConnectionDowngradeReward(Connection));

        private void PlayBulldozeAnimationForSecondPortal(Railroad.Tunnel tunnel) {
            var curObject = GetOwnBoardObject();
            var curPortal = curObject.Node as TunnelPortal;
            // Single requires exactly one portal other than the one under bulldozing; it throws
            // otherwise.
            var secondPortal = tunnel.TunnelPortals.Single(portal => portal != curPortal);
            secondPortal.BoardTunnelPortal.PlayBulldozingAnimation();
        }

    }
}
