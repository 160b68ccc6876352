using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building
{
    /// <summary>
    /// Helpers for deferred construction and demolition with the Expect Delays DLC.
    /// </summary>
    public static class DelayedConstruction
    {
        /// <summary>
        /// True when the Expect Delays DLC is owned, delays and construction time are
        /// enabled and the game is in play mode. Returns false instead of throwing.
        /// </summary>
        public static bool IsDelayActive()
        {
            try
            {
                // Any null link in the dependency chain makes the delay inactive; the catch also
                // turns exceptions from the DLC or settings lookups into false.
                return Ctx.Deps?.ModController != null
                    && Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays)
                    && Ctx.Deps.LevelController?.StartSettings != null
                    && Ctx.Deps.LevelController.StartSettings.ExpectDelaysEnabled
                    && Ctx.Deps.LevelController.StartSettings.ConstructionTimeEnabled
                    && Ctx.Deps.CurrentMode == GameMode.Play;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the node together with its linked nodes:
        /// MaintenanceDepotEntry ↔ MaintenanceDepot; CoachYardEntry ↔ CoachYard;
        /// Tunnel → its TunnelPortals; TunnelPortal → Tunnel + Tunnel.TunnelPortals.
        /// </summary>
        public static List<Node> GetLinkedNodes(Node node)
        {
            // The node itself is always first, so callers can rely on group[0] being the node
            // passed in.
            var result = new List<Node> { node };
            void Add(Node companion)
            {
                // Skips nulls and duplicates, so a portal that appears both directly and in its
                // tunnel's list is added once.
                if (companion != null && !result.Contains(companion)) result.Add(companion);
            }

            switch (node)
            {
                case MaintenanceDepotEntry mde:
                    Add(mde.MaintenanceDepot);
                    break;
                case global::Game.MaintenanceDepot md:
                    Add(md.Entry);
                    break;
                case CoachYardEntry cye:
                    Add(cye.CoachYard);
                    break;
                case global::Game.CoachYard cy:
                    Add(cy.Entry);
                    break;
                case Railroad.Tunnel tunnel:
                    tunnel.TunnelPortals?.ForEach(Add);
                    break;
                case TunnelPortal tp:
                    Add(tp.Tunnel);
                    // A portal pulls in its sibling portals through the tunnel, so demolishing one
                    // portal covers the whole tunnel group.
                    tp.Tunnel?.TunnelPortals?.ForEach(Add);
                    break;
            }
            return result;
        }

        /// <summary>
        /// True only when the built object has the grabbed object's type, the grab
        /// origin equals the grid point and, for semaphores, the direction still matches.
        /// </summary>
        public static bool IsUnmovedGrabRedrop(IModelObject grabbed,
                                               Vector2? grabbedFrom,
                                               GridDirection grabbedDirection,
                                               Vector2 gridPoint,
                                               IModelObject built)
        {
            if (grabbed == null || built == null) return false;
            // A grab without a recorded origin never counts as an unmoved redrop.
            if (!grabbedFrom.HasValue || grabbedFrom.Value != gridPoint) return false;
            if (built.GetType() != grabbed.GetType()) return false;
            // A semaphore dropped on the same point but turned is a real change, not a redrop.
            if (built is Semaphore sem && !Equals(sem.GridDirection, grabbedDirection))
                return false;
            return true;
        }

        /// <summary>
        /// Releases the allocation of a node that is about to be demolished. An allocated
        /// connection is deallocated; an allocated point whose construction blocks
        /// traversal deallocates its allocated connections and resets its own state.
        /// </summary>
        public static void DeallocateForDemolition(Node node)
        {
            if (node is Connection connection)
            {
                // Only allocated connections are released; other states are left untouched.
                if (node.AllocationState != Node.State.Allocated) return;
                connection.Deallocate();
                return;
            }

            if (node is Point point && node.AllocationState == Node.State.Allocated)
            {
                // Points whose construction does not block traversal keep their allocation while
                // demolishing.
                if (!node.ConstructionBlocksTraversal) return;
                point.Connections
                    .Where(c => c != null && c.AllocationState == Node.State.Allocated)
                    .ToList()
                    .ForEach(c => c.Deallocate());
                // Deallocating the connections may already have reset the point, so the state is
                // checked again before resetting it.
                if (point.AllocationState == Node.State.Allocated)
                    point.ResetAllocationState();
            }
        }

        /// <summary>
        /// Returns the first board IBulldozer at the grid point whose Bulldozed is the
        /// subject, optionally filtered by constructionWorkerType (ignored when null).
        /// </summary>
        public static IBulldozer ResolveBulldozer(Vector2 gridPoint, Type constructionWorkerType, IModelObject subject)
        {
            var candidates = Ctx.Deps.GameBoard?.GetObjects<IBulldozer>(gridPoint);
            if (candidates == null) return null;
            // Reference equality on Bulldozed: only the bulldozer that owns this exact subject
            // matches.
            return candidates.FirstOrDefault(b =>
                (constructionWorkerType == null || constructionWorkerType.IsInstanceOfType(b)) &&
                b.Bulldozed == subject);
        }

        // Deferred demolition retry guard: node → number of retries already armed.
        // Cleared on success, cancellation and via ClearDemolitionRetries.
        private static readonly Dictionary<Node, int> demolitionRetryAttempts = new Dictionary<Node, int>();
        /// <summary>
        /// With MaxDemolitionRetries 3 and a delay of 0.1, a group gets at most three re-arms
        /// before it is cancelled.
        /// </summary>
        private const int MaxDemolitionRetries = 3;
        private const float DemolitionRetryDelay = 0.1f;

        public static void ClearDemolitionRetries()
        {
            demolitionRetryAttempts.Clear();
        }

        /// <summary>
        /// Deferred demolition, cancel path: every linked node still demolishing
        /// leaves that state, retry counters are cleared and the board is refreshed.
        /// </summary>
        public static void CancelDemolition(Node node)
        {
            var group = GetLinkedNodes(node);
            foreach (var member in group)
            {
                if (member.ConstructionState == ConstructionState.Demolishing)
                    member.CancelConstructionState();
            }
            // Counters are removed for the whole group, because a retry stores its attempt number
            // on every demolishing member.
            group.ForEach(member => demolitionRetryAttempts.Remove(member));
            group.ForEach(member => member.BoardNode?.Refresh());
            Ctx.Deps?.EventManager?.TriggerInterlockingChangedInNextFrame();
        }

        /// <summary>
        /// Deferred demolition, success path: clears the construction state on every
        /// linked node, resolves the bulldozer on the area and executes its bulldoze
        /// action. If none is available the demolition is re-armed for a retry, or
        /// cancelled once the retries are used up.
        /// </summary>
        public static void CompleteDemolition(Node node)
        {
            var group = GetLinkedNodes(node);
            var restoreStates = new Dictionary<Node, float>();
            // Durations are recorded before the states are cleared, because a retry needs them to
            // restore Demolishing.
            foreach (var member in group)
                if (member.ConstructionState == ConstructionState.Demolishing)
                    restoreStates[member] = member.ConstructionDuration;
            // States are cleared first so the bulldoze action below does not see the group as
            // still under construction.
            group.ForEach(member => member.CancelConstructionState());

            IBulldozer bulldozer = null;
            Vector2 bulldozerPoint = default;
            // The first member with a grid point and a matching bulldozer wins; members without a
            // grid point, such as a tunnel with no portals, are skipped.
            foreach (var member in group)
            {
                var memberPoint = GetNodeGridPoint(member);
                if (memberPoint == null) continue;
                bulldozer = ResolveBulldozer(memberPoint.Value, null, member);
                if (bulldozer != null) { bulldozerPoint = memberPoint.Value; break; }
            }
            var action = bulldozer?.EvaluateConstructionActions(bulldozerPoint)
                .FirstOrDefault(a => a != null && a.ActionType == ConstructionAction.Type.Bulldoze);
            if (bulldozer == null || action is not { EventualResult: { Executable: true } })
            {
                var noOrderFailure = bulldozer == null
                    ? "no bulldozer resolvable"
                    : (action == null ? "no bulldoze action offered" : "bulldoze action not executable");
                // Deselect before re-arming or cancelling so no bulldozer stays selected after a
                // failed attempt.
                bulldozer?.Deselect();
                if (RearmDemolitionRetry(group, restoreStates, noOrderFailure)) return;
                UnityEngine.Debug.LogWarning(
                    $"Deferred demolition CANCELLED at {GetNodeGridPoint(node)}: {noOrderFailure} after {MaxDemolitionRetries} retries " +
                    $"(group of {group.Count}: {string.Join(", ", group.Select(member => member.Name))}) — group returns to service, no refund");
                CancelDemolition(node);
                return;
            }

            // The counters are dropped before execution, so a later failure starts a fresh retry
            // budget.
            group.ForEach(member => demolitionRetryAttempts.Remove(member));
            var executionResult = action.ExecuteInternal();
            if (!executionResult.Executable)
            {
                UnityEngine.Debug.LogWarning(
                    $"Deferred demolition CANCELLED at {bulldozerPoint}: bulldoze became non-executable at execution time " +
                    $"(group of {group.Count}: {string.Join(", ", group.Select(member => member.Name))}) — group returns to service, no refund");
                bulldozer.Deselect();
                CancelDemolition(node);
                return;
            }

            // Topology and incident membership are marked stale only after a bulldoze that
            // succeeded.
            Ctx.Deps.GameBoard.Builder.TopologyPossiblyOutdated = true;
            Ctx.Deps.DisruptionSystem?.MarkAreaIncidentMembershipDirty();
            if (!action.SuccessSound.IsNull)
                RuntimeManager.PlayOneShot(action.SuccessSound, GameBoard.ScalePoint(bulldozerPoint, 0));
            ShowRefundText(Ctx.Deps.GameControllers.Wallet.UpdateWallet(executionResult.BalanceChange), bulldozerPoint);
            Ctx.Deps.EventManager.TriggerConstructionActionInitiated(bulldozerPoint, bulldozer, action, executionResult);
            bulldozer.Deselect();
            new InterlockingBuilder().Build();
        }

        /// <summary>
        /// Restores the demolishing state with a short delay so the demolition is tried
        /// again. Returns false when nothing was demolishing or the retry budget is spent.
        /// </summary>
        private static bool RearmDemolitionRetry(List<Node> group, Dictionary<Node, float> demolishingDurations, string failure)
        {
            if (demolishingDurations.Count == 0) return false;
            // The attempt number is one more than the highest counter in the group; for example,
            // counters {1, 2} give attempt 3.
            int attempt = 1;
            foreach (var member in group)
            {
                if (demolitionRetryAttempts.TryGetValue(member, out var earlier))
                    attempt = Math.Max(attempt, earlier + 1);
            }
            // The fourth attempt exceeds the limit of 3, so the caller cancels instead of
            // re-arming.
            if (attempt > MaxDemolitionRetries) return false;
            foreach (var kv in demolishingDurations)
            {
                demolitionRetryAttempts[kv.Key] = attempt;
                kv.Key.RestoreConstructionState(
                    ConstructionState.Demolishing, DemolitionRetryDelay,
                    Math.Max(kv.Value, DemolitionRetryDelay));
                kv.Key.BoardNode?.Refresh();
            }
            UnityEngine.Debug.Log(
                $"Deferred demolition at {GetNodeGridPoint(group[0])}: {failure} " +
                $"(group of {group.Count}) — re-armed for retry {attempt}/{MaxDemolitionRetries}, " +
                $"likely a one-frame-stale board query during topology churn");
            return true;
        }

        static void ShowRefundText(Score.Wallet.BalanceChange change, Vector2 gridPoint)
        {
            if (change.IsEmpty) return;
            // One scroll text can show either money or inventory, not both.
            if (change.IsMixingMoneyWithInventory)
            {
                UnityEngine.Debug.LogError("Mixed money and inventory change not supported");
                return;
            }
            var type = change.IsPurelyNegative ? ScrollText.Type.Alert : ScrollText.Type.Positive;
            if (change.IsInventoryChange)
                ScrollText.ShowText(StringUtils.ReplaceHighlight(change.InventoryChangeToString()), gridPoint, type, true);
            else
                ScrollText.ShowMoneyText(FormattingUtils.FormatBalanceChangeColored(change), gridPoint);
        }

        static Vector2? GetNodeGridPoint(Node node)
        {
            switch (node)
            {
                case Point p: return p.GridPoint;
                case ISpotConnection c: return c.SpotGridPoint;
                case Railroad.Tunnel t: return t.TunnelPortals?.FirstOrDefault(p => p != null)?.GridPoint;
                case IBendingConnection b when b.BendingGridPoints?.Count > 0:
                    // A bending connection uses its middle grid point; with 5 points that is index
                    // 2.
                    return b.BendingGridPoints[b.BendingGridPoints.Count / 2];
            }
            return null;
        }
    }
}
