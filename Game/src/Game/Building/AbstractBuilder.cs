/*
 * Builder tools that place board objects. EvaluateConstructionActions or InitWith records the
 * hovered grid point and calls Reevaluate, which clears all state and runs Evaluate. Evaluate asks
 * the subclass about topology, gathers the affected railroad nodes, and refuses construction if
 * any of them is in a state that forbids it. The single BuildAction then reads canBuild,
 * buildingMessage and expandedNodes to predict cost and outcome, and calls Build only when that
 * prediction is executable. When initializedWith is set, the builder is placing an object that was
 * grabbed earlier rather than buying a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using Node = Game.Railroad.Node;
using BalanceChange = Game.Score.Wallet.BalanceChange;

namespace Game.Building {
    /// <summary>
    /// The TNode type argument is the model type that PlaceGrabbed casts to and returns.
    /// </summary>
    public abstract class AbstractBuilder<TNode, TBoardObject, TBuildingItem>
        : AbstractConstructionWorker<TBoardObject, TBuildingItem>, IBuilder where TNode : IModelObject
        where TBoardObject : IBoardObject
        where TBuildingItem : IBuildingItem {
        /// <summary>
        /// Set by OnCellEnter, and temporarily by CanBuildInCell; every evaluation reads the cell
        /// through GridPoint.
        /// </summary>
        protected Vector2 CurrentGridPoint { get; set; }
        protected override Vector2 GridPoint => CurrentGridPoint;

        public virtual bool HalfCell => false;
        public bool CanBuild => canBuild;
        public abstract int? AmountToPay { get; }
        public abstract Tuple<IBuildingItem, int> ItemsToBuy { get; }
        public abstract Tuple<IBuildingItem, int> ItemsToRefund { get; }

        public virtual IBoardObject Ghost => GetOwnBoardObject();

        /// <summary>
        /// Final verdict of the last Evaluate; it stays false while topology or allocation state
        /// forbids building.
        /// </summary>
        protected bool canBuild;
        protected CachedLocalizedString buildingMessage;

        /// <summary>
        /// Nodes touched by the construction. It is reset to null at the start of each Evaluate,
        /// and EvaluateAllocationState checks each of them.
        /// </summary>
        protected ISet<Railroad.Node> expandedNodes;

        /// <summary>
        /// Cached topology result, so that Evaluate(false) can reuse it without calling
        /// EvaluateTopology again.
        /// </summary>
        private bool canBuildByTopology;
        private CachedLocalizedString buildingMessageByTopology;

        /// <summary>
        /// Object being re-placed after a grab. When it is non-null, BuildAction charges nothing,
        /// and PlaceGrabbed moves this object instead of creating a new one.
        /// </summary>
        protected IModelObject initializedWith;

        protected abstract void EvaluateTopology(
            out bool canBuildByTopology,
            out CachedLocalizedString buildingMessageByTopology);

        public IFocusable Focused => null;

        /// <summary>
        /// Every cell change goes through a full Reevaluate, so canBuild always matches the current
        /// cell.
        /// </summary>
        protected void OnCellEnter(Vector2 currentGridPoint) {
            CurrentGridPoint = currentGridPoint;
            Reevaluate();
        }

        /// <summary>
        /// Only one action is offered, and it is evaluated for gridPoint before the list is
        /// returned.
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint) {
            OnCellEnter(gridPoint);
            return new List<ConstructionAction> { new BuildAction(this) };
        }

        public override void Select() {
        }

        public override void Deselect() {
        }

        /// <summary>
        /// ClearState runs first, so no message or node set from the previous cell survives into
        /// this evaluation.
        /// </summary>
        public override void Reevaluate() {
            ClearState();
            Evaluate();
        }

        /// <summary>
        /// Evaluates another cell without moving the builder. The grid point and both build flags
        /// are saved here and put back afterwards, and the verdict for the probed cell is returned.
        /// </summary>
        protected bool CanBuildInCell(Vector2 currentGridPoint) {
            var oldGridPoint = CurrentGridPoint;
            var oldCanBuild = canBuild;
            var oldCanBuildByTopology = canBuildByTopology;

            CurrentGridPoint = currentGridPoint;
            canBuild = false;
            canBuildByTopology = false;
            buildingMessageByTopology = null;
            buildingMessage = null;

            Evaluate();

            var result = canBuild;

            CurrentGridPoint = oldGridPoint;
            canBuild = oldCanBuild;
            canBuildByTopology = oldCanBuildByTopology;

            return result;
        }

        public virtual void InitWith(IModelObject modelObject, Vector2 at) {
            initializedWith = modelObject;
            OnCellEnter(at);
        }

        /// <summary>
        /// Passing includingTopology false reuses canBuildByTopology and buildingMessageByTopology
        /// from the previous call. The steps run in order: topology first, then nodes, then
        /// allocation state.
        /// </summary>
        protected void Evaluate(bool includingTopology = true) {
            canBuild = false;
            expandedNodes = null;

            if (includingTopology) {
                EvaluateTopology(out canBuildByTopology, out buildingMessageByTopology);
            }

            // If topology fails, the node set stays null, so allocation state is never checked and
            // the topology message is shown.
            if (!canBuildByTopology) {
                buildingMessage = buildingMessageByTopology;
                return;
            }

            // EvaluateTopology may fill expandedNodes itself. GetExpandedNodes is called only when
            // it left the set null.
            if (expandedNodes == null) {
                expandedNodes = GetExpandedNodes();
            }

            EvaluateAllocationState(out var canBuildByAllocationState, out var buildingMessageByAllocationState);
            if (!canBuildByAllocationState) {
                canBuild = false;
                buildingMessage = buildingMessageByAllocationState;
                return;
            }

            // On success the topology message is kept, so a topology check can attach a note even
            // when building is allowed.
            buildingMessage = buildingMessageByTopology;
            canBuild = true;
        }

        protected abstract ISet<Node> GetExpandedNodes();

        /// <summary>
        /// Building is refused when any non-null node has StatePermitsConstruction false. A null or
        /// empty node set allows building.
        /// </summary>
        protected virtual void EvaluateAllocationState(out bool canBuild,
                                                       out CachedLocalizedString buildingMessage) {
            canBuild = false;
            buildingMessage = null;

            if (expandedNodes is not null) {
                foreach (var expandedNode in expandedNodes) {
                    // The pattern matches null nodes and nodes that permit construction, and both
                    // are skipped.
                    if (expandedNode is not { StatePermitsConstruction: false }) {
                        continue;
                    }

                    buildingMessage = UnsuitableAllocationStateMessage.GetLocalizedString();
                    return;
                }
            }

            canBuild = true;
        }

        /// <summary>
        /// The base version clears the grabbed object and fires the board-object-built event. It
        /// returns null, which ExecuteInternal passes on as the built object.
        /// </summary>
        protected virtual IModelObject Build() {
            initializedWith = null;

            Deps.EventManager.TriggerBoardObjectBuilt();
            return null;
        }

        protected virtual void ClearState() {
            expandedNodes = null;
            canBuild = false;
            canBuildByTopology = false;
            buildingMessageByTopology = null;
            buildingMessage = null;
        }

        public virtual void OnBuildingFinished() {
        }

        /// <summary>
        /// Re-places a grabbed object at GridPoint. The object must be both IMovable and a Node;
        /// otherwise an error is logged and default is returned. The current ghost's game object is
        /// reset to its prefab state and handed to the placeable controller as the node's
        /// placeable.
        /// </summary>
        protected virtual TNode PlaceGrabbed() {
            if (initializedWith == null) {
                return default;
            }

            if (initializedWith is not IMovable movableModelObject) {
                Debug.LogError($"Trying to place grabbed {initializedWith} but is not IMovable");
                return default;
            }

            if (initializedWith is not Node node) {
                Debug.LogError($"Trying to place grabbed {initializedWith} but is not Node");
                return default;
            }

            movableModelObject.MoveTo(GridPoint);

            var nodePlaceable = Ctx.Deps.NodeRepository.GetPlaceable(node);
            var ghost = GetOwnBoardObject().GameObject;
            var boardObject = ghost.GetComponent<IBoardObject>();
            boardObject?.ResetToPrefabState();
            Ctx.Deps.PlaceableController.PlaceFromGameObject(nodePlaceable, ghost);

            // initializedWith is cleared after placing, so a later EventualResult charges the
            // normal price again.
            var placed = initializedWith;
            initializedWith = null;
            return (TNode)placed;
        }

        private class BuildAction : ConstructionAction {
            private readonly AbstractBuilder<TNode, TBoardObject, TBuildingItem> builder;

            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsBuild;

            public BuildAction(AbstractBuilder<TNode, TBoardObject, TBuildingItem> builder) {
                this.builder = builder;
            }

            public override Type ActionType => Type.Build;
            public override Mode OperationMode => Mode.SingleStage;
            public override string FontIcon => "\uF00C";
            public override EventReference SuccessSound {
                get {
                    // Signals, sensors and buildings each get their own FMOD event; every other
                    // category uses the generic build-complete sound.
                    var eventPath = builder.BuildingItem.Category switch {
                        BuildingCategory.Signals => "event:/Dispatcher board/construction/build_signals",
                        BuildingCategory.Sensors => "event:/Dispatcher board/construction/build_sensors",
                        BuildingCategory.Buildings => "event:/Dispatcher board/construction/build_buildings",
                        _ => "event:/Dispatcher board/construction/build_complete"
                    };
                    return RuntimeManager.PathToEventReference(eventPath);
                }
            }

            public override InputAction InputAction { get; set; }

            public override ExecutionResult EventualResult {
                get {
                    // When a grabbed object is being placed, the balance change is zero, so moving
                    // an object costs nothing.
                    if (builder.initializedWith != null) {
                        return new ExecutionResult(builder.CanBuild,
                                                   builder.buildingMessage,
                                                   new BalanceChange(0),
                                                   builder.expandedNodes?.FirstOrDefault());
                    }

                    // The price is subtracted, and a null AmountToPay counts as 0. For example,
                    // AmountToPay 50 gives a balance change of -50.
                    var balanceChange = new BalanceChange(-builder.AmountToPay ?? default);
                    if (builder.ItemsToBuy != null) {
                        builder.ItemsToBuy.Deconstruct(out var buildingItem, out var toBuy);
                        // Bought items leave the inventory (negative count), and refunded items
                        // are added back below.
                        balanceChange.UpdateInventoryChanges(buildingItem, -toBuy);
                    }

                    if (builder.ItemsToRefund != null) {
                        builder.ItemsToRefund.Deconstruct(out var buildingItem, out var toRefund);
                        balanceChange.UpdateInventoryChanges(buildingItem, toRefund);
                    }

                    return new ExecutionResult(builder.CanBuild,
                                               builder.buildingMessage,
                                               balanceChange,
                                               builder.expandedNodes?.FirstOrDefault());
                }
            }

            /// <summary>
            /// The prediction is recomputed at execution time. If it is not executable, it is
            /// returned unchanged and nothing is built.
            /// </summary>
            public override ExecutionResult ExecuteInternal() {
                var eventualResult = EventualResult;
                if (!eventualResult.Executable) {
                    return eventualResult;
                }

                var justBuilt = builder.Build();
                return new ExecutionResult(true,
                                           eventualResult.Message,
                                           eventualResult.BalanceChange,
                                           builder.expandedNodes?.FirstOrDefault(),
                                           justBuilt);
            }
        }
    }
}
