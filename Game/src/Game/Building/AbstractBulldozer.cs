/*
 * Bulldozer tools and the action that executes them. AbstractBulldozer.Reevaluate decides whether
 * the object under the tool may be removed and records why not. EvaluateConstructionActions then
 * offers an optional clear-signal action, the bulldoze action, and an optional grab action.
 * BulldozeAction turns the bulldozer's refund amount and refunded items into a predicted balance
 * change. On execution it removes the object, tells a grabbable object that the removal is final,
 * and plays the animation.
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
using BalanceChange = Game.Score.Wallet.BalanceChange;

namespace Game.Building {
    public class BulldozeAction : ConstructionAction {
        protected readonly IBulldozer bulldozer;

        public override Type ActionType => Type.Bulldoze;
        public override Mode OperationMode => Mode.SingleStage;
        public override string FontIcon => "\uE2AF";

        public override ExecutionResult EventualResult {
            get {
                // Money is refunded as a positive change, with null counting as 0, and each
                // refunded item tuple is added back to the inventory.
                var balanceChange = new BalanceChange(bulldozer.AmountToRefund ?? default);
                bulldozer.ItemsToRefund?.ForEach(tuple => balanceChange.UpdateInventoryChanges(tuple.Item1, tuple.Item2));

                return new ExecutionResult(bulldozer.CanBulldoze, bulldozer.BulldozingMessage, balanceChange,
                                           bulldozer.Bulldozed,
                                           bulldozer.Bulldozed);
            }
        }

        public override EventReference SuccessSound { get; } =
            RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/dismantle");

        public override InputAction InputAction { get; set; } =
            Ctx.Deps.InputActions.ConstructionControls.ConstructionBulldoze;

        public override CachedLocalizedString ActionDescription { get; } =
            Ctx.Deps.LocalizationController.LsBulldoze;

        public BulldozeAction(IBulldozer bulldozer) {
            this.bulldozer = bulldozer;
        }

        /// <summary>
        /// Bulldoze returns the object captured before PerformBulldozing runs, so the notification
        /// below still reaches it. The result returned is the prediction computed before the
        /// removal.
        /// </summary>
        public override ExecutionResult ExecuteInternal() {
            var eventualResult = EventualResult;
            if (!eventualResult.Executable) {
                return eventualResult;
            }

            if (bulldozer.Bulldoze() is IGrabbableModelObject grabbableModelObject) {
                grabbableModelObject.OnBulldozedIrreversibly();
            }

            bulldozer.PlayBulldozingAnimation();
            return eventualResult;
        }
    }

    public abstract class AbstractBulldozer<TBoardObject, TBuildingItem> : AbstractConstructionWorker<TBoardObject, TBuildingItem>, IBulldozer
        where TBoardObject : IBoardObject
        where TBuildingItem : IBuildingItem {
        protected bool canBulldoze;
        protected CachedLocalizedString cantBulldozeMessage;

        protected bool IsSelected { get; private set; }

        /// <summary>
        /// True when there is no own board object, or when that object reports itself cleared.
        /// </summary>
        public bool IsCleared {
            get {
                var boardObject = GetOwnBoardObject();
                return boardObject == null || boardObject.IsCleared;
            }
        }

        protected IModelObject ModelObject => GetOwnBoardObject().ModelObject;

        public virtual IModelObject Bulldozed => ModelObject;
        public virtual bool HasConfigurationContextAction => true;

        /// <summary>
        /// While construction draws from inventory, objects that were not built from inventory
        /// cannot be bulldozed. The allocation-state check runs only after that test passes.
        /// </summary>
        public override void Reevaluate() {
            var modelObject = ModelObject;

            canBulldoze = true;
            if (!modelObject.BuiltFromInventory && Deps.ConstructionController.IsBuildingFromInventory()) {
                canBulldoze = false;
                cantBulldozeMessage = LsNotBuiltFromInventory;
                return;
            }

            EvaluateState(modelObject, out var newCanBulldoze, out var newCantBulldozeMessage);
            canBulldoze = newCanBulldoze;
            cantBulldozeMessage = newCantBulldozeMessage;
        }

        private CachedLocalizedString LsNotBuiltFromInventory => Ctx.Deps.LocalizationController.LsNotBuiltFromInventory;

        /// <summary>
        /// Reevaluate runs first, so the BulldozeAction created below reports current state. The
        /// action order is: clear signal (only for an allocated semaphore at gridPoint), then
        /// bulldoze, then grab (only when the subject is grabbable).
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint) {
            Reevaluate();

            IList<ConstructionAction> actions = new List<ConstructionAction>();
            var boardSignal = GameBoard.GetObject<BoardSemaphore>(gridPoint);
            var semaphore = boardSignal?.Semaphore;
            if (semaphore is not null && semaphore.AllocationState == Node.State.Allocated) {
                actions.Add(new ClearSignalAction(semaphore));
            }

            var bulldozeAction = new BulldozeAction(this);
            actions.Add(bulldozeAction);

            if (bulldozeAction.EventualResult.Subject is IGrabbableModelObject) {
                actions.Add(new GrabAction(this));
            }

            return actions;
        }

        public override void Select() {
            Reevaluate();
            IsSelected = true;
        }

        public override void Deselect() {
            if (this == null) {
                return;
            }

            cantBulldozeMessage = null;
            canBulldoze = false;
            IsSelected = false;
        }

        /// <summary>
        /// The node check reads the ModelObject property while the point check uses the argument;
        /// Reevaluate passes ModelObject, so both refer to the same object. A point with no
        /// connections passes, because All is true on an empty set.
        /// </summary>
        protected void EvaluateState(IModelObject modelObject, out bool canBulldoze, out CachedLocalizedString cantBulldozeMessage) {
            canBulldoze = true;
            cantBulldozeMessage = null;

            if (ModelObject is Node node && !node.StatePermitsConstruction) {
                canBulldoze = false;
                cantBulldozeMessage = UnsuitableAllocationStateMessage;
                return;
            }

            if (modelObject is not Point point) {
                return;
            }

            if (point.Connections.All(c => c.StatePermitsConstruction)) {
                return;
            }

            canBulldoze = false;
            cantBulldozeMessage = UnsuitableAllocationStateMessage;
        }

        public bool CanBulldoze => canBulldoze;

        public virtual bool ShallDescend => true;
        public CachedLocalizedString BulldozingMessage => cantBulldozeMessage;

        public IModelObject Bulldoze() {
            var bulldozed = Bulldozed;
            PerformBulldozing();
            return bulldozed;
        }

        public void PlayBulldozingAnimation() {
            GetOwnBoardObject().PlayBulldozingAnimation();
        }

        public void PlayGrabbingAnimation() {
            GetOwnBoardObject().PlayGrabbingAnimation();
        }

        protected abstract void PerformBulldozing();

        /// <summary>
        /// By default, one unit of this worker's building item is returned.
        /// </summary>
        public virtual IList<Tuple<IBuildingItem, int>> ItemsToRefund =>
            new List<Tuple<IBuildingItem, int>> { new(GetBuildingItem(), 1) };

        public virtual bool AmendsBuilding(IBuildingItem buildingItem) {
            return false;
        }

        public virtual int? AmountToRefund => default;
    }
}
