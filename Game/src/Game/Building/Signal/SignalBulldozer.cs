/*
 * Handles removing and amending semaphores on the board. Reevaluate decides whether bulldozing is
 * allowed. ItemsToRefund returns the signal's own item plus whatever a shunting or perpetual
 * circuit on the same grid point would refund. PerformBulldozing releases paths and links before
 * removing the semaphore and refreshing implicit sensor signals on its former connections.
 * EvaluateConstructionActions adds the nested amendment actions: rotate for every signal, plus a
 * manual-to-auto or auto-to-manual type switch depending on the current type. Each action computes
 * an EventualResult preview, and ExecuteInternal reads it again before changing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Building.ShuntingCircuit;
using Game.Building.PerpetualCircuit;
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using Utils;

namespace Game.Building.Signal
{
    public class SignalBulldozer : PointBulldozer<BoardSemaphore, IBuildingItem>
    {
        /// <summary>
        /// Looked up from the item repository on each access; used for the refund and for the
        /// inventory swap in the type-change actions.
        /// </summary>
        private ManualSignalItem ManualSignalItem => Deps.BuildingItemRepository.GetItem<ManualSignalItem>();
        private AutoSignalItem AutoSignalItem => Deps.BuildingItemRepository.GetItem<AutoSignalItem>();
        
        /// <summary>
        /// Casts the point this bulldozer owns; every action below reads the signal through this
        /// property at call time.
        /// </summary>
        private Semaphore Signal => (Semaphore) GetOwnPoint();
        
        public override IList<Tuple<IBuildingItem, int>> ItemsToRefund
        {
            get
            {
                // Starts with one unit of the signal's own item, manual or auto as chosen by
                // GetBuildingItem.
                IEnumerable<Tuple<IBuildingItem, int>> retVal = new List<Tuple<IBuildingItem, int>> {new Tuple<IBuildingItem, int>(GetBuildingItem(), 1)};

                // A shunting circuit on the same grid point contributes its own bulldozer's refund
                // list. SingleOrDefault returns null when there is no circuit and throws if more
                // than one is found. A missing bulldozer component also yields null.
                IEnumerable<Tuple<IBuildingItem, int>> shuntingCircuitItems =
                    GetModelObjects<ShuntingCircuit.ShuntingCircuit>(GridPoint)
                        .SingleOrDefault()
                        ?.BoardObject.GameObject.GetComponent<ShuntingCircuitBulldozer>()
                        ?.ItemsToRefund;
                // Null lists become empty sequences, so an auto signal with no circuits refunds
                // just (AutoSignalItem, 1).
                retVal = retVal.Concat(shuntingCircuitItems ?? Enumerable.Empty<Tuple<IBuildingItem, int>>());

                IEnumerable<Tuple<IBuildingItem, int>> perpetualCircuitItems =
                    GetModelObjects<PerpetualCircuit.PerpetualCircuit>(GridPoint)
                        .SingleOrDefault()
                        ?.BoardObject.GameObject.GetComponent<PerpetualCircuitBulldozer>()
                        ?.ItemsToRefund;
                
                // ToList materialises the concatenation; a manual signal with one shunting circuit
                // returns the manual item followed by the circuit's entries.
                return retVal.Concat(perpetualCircuitItems ?? Enumerable.Empty<Tuple<IBuildingItem, int>>()).ToList();
            }
        }

        /// <summary>
        /// Runs after the base checks and only ever turns bulldozing off. Each failing check
        /// overwrites the message, so when a signal is both locked and holds a link, the allocation
        /// message is the one shown.
        /// </summary>
        public override void Reevaluate()
        {
            base.Reevaluate();

            // Inactive signals stop here, so the later checks never replace their message.
            if (!Signal.Active)
            {
                canBulldoze  = false;
                cantBulldozeMessage = LsInactive;
                return;
            }

            // Locked signals can still be removed in the editor.
            if (Signal.Locked && !InEditor)
            {
                canBulldoze = false;
                cantBulldozeMessage = LsLocked;
            }

            // Can't destroy a locked link
            if (Signal.AllocationState != Node.State.Allocated &&
                Signal.ActingFrom?.AllocationState == Node.State.Allocated && !Signal.ActingFrom.CanDeallocate())
            {
                // Triggered when the signal holds no allocation itself but the link it acts from
                // is allocated and refuses CanDeallocate.
                canBulldoze = false;
                cantBulldozeMessage = UnsuitableAllocationStateMessage;
            }
        }

        /// <summary>
        /// Rotate is offered for every signal. Manual signals also get the upgrade to auto and Auto
        /// signals the downgrade to manual, while any other type gets rotate only.
        /// </summary>
        public override IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint)
        {
            IList<ConstructionAction> constructionActions = base.EvaluateConstructionActions(gridPoint);
            constructionActions.Add(new RotateAction(this));
            switch (Signal.Type)
            {
                case Semaphore.SemaphoreType.Manual:
                    constructionActions.Add(new NextTypeAction(this));
                    break;
                case Semaphore.SemaphoreType.Auto:
                    constructionActions.Add(new PreviousTypeAction(this));
                    break;
            }
            return constructionActions;
        }

        /// <summary>
        /// Order matters here. Paths and links are released while the semaphore is still on the
        /// board, then it is removed, its neighbours are refreshed, and the event fires last.
        /// </summary>
        protected override void PerformBulldozing()
        {
            BoardSemaphore boardSemaphore = GetOwnBoardObject();
            Semaphore semaphore = boardSemaphore.Semaphore;
            // Let the semaphore release the path that exists from it
            if (semaphore.AllocationState == Node.State.Allocated && semaphore.ActingFrom?.AllocationState == Node.State.Free)
            {
                Ctx.Deps.RoutingController.DeletePathFromSemaphore(semaphore);
                // Remove the AutoRouteQueue, because this semaphore had a valid path, whose
                // allocation is just terminated, which makes the automatic routes outdated
                semaphore.ClearAutoRouteQueue();
            }
            
            // Deallocate the link before deleting (lest a NullReferenceException ensues in the base.ActingFrom.deallocate()
            if (semaphore.AllocationState != Node.State.Allocated &&
                semaphore.ActingFrom?.AllocationState == Node.State.Allocated)
            {
                semaphore.ActingFrom.Deallocate();
            }

            // ToList copies the connections before RemoveSemaphore runs, so the refresh works from
            // the set the signal had while on the board.
            List<Connection> formerConnections = semaphore.Connections.ToList();
            
            GameBoard.RemoveSemaphore(boardSemaphore);
            RefreshSensorImplicitSignals(formerConnections);

            // Raised after removal and refresh, so listeners see the board without this semaphore.
            Deps.EventManager.TriggerOnSemaphoreBulldozed(semaphore);
        }

        /// <summary>
        /// Claims both signal items, manual and auto, for this bulldozer.
        /// </summary>
        public override bool AmendsBuilding(IBuildingItem buildingItem)
        {
            return buildingItem is AutoSignalItem || buildingItem is ManualSignalItem;
        }

        /// <summary>
        /// Maps the signal type to its item. A point that is not a Semaphore yields null and falls
        /// to the discard arm, which throws just as an unknown type does.
        /// </summary>
        protected override IBuildingItem GetBuildingItem()
        {
            return (GetOwnPoint() as Semaphore)?.Type switch
            {
                Semaphore.SemaphoreType.Manual => Deps.BuildingItemRepository.GetItem<ManualSignalItem>(),
                Semaphore.SemaphoreType.Auto => Deps.BuildingItemRepository.GetItem<AutoSignalItem>(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Flips the signal's facing at no cost; allowed only on an active signal that is unlocked
        /// or is being edited in the editor.
        /// </summary>
        private class RotateAction : BuildingAmendmentAction
        {
            private readonly SignalBulldozer signalBulldozer;
            
            public override Type ActionType => Type.Rotate;
            public override Mode OperationMode => Mode.SingleStage;
            public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsRotate;
            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.ConstructionControls.ConstructionRotate;
            public override IBuildingItem AmendsBuildingOf => signalBulldozer.BuildingItem;
            public override bool BuildingOnly => false;
            public override string FontIcon => "\uF2F1";
            /// <summary>
            /// Inactive is checked before locked, as in Reevaluate. Every result carries a zero
            /// balance change and the signal as both targets.
            /// </summary>
            public override ExecutionResult EventualResult
            {
                get
                {
                    if (!Signal.Active)
                        return new ExecutionResult(executable: false, 
                            message: Ctx.Deps.LocalizationController.LsInactive,
                            new BalanceChange(0),
                            Signal,
                            Signal);
                    if (Signal.Locked && !signalBulldozer.InEditor)
                        return new ExecutionResult(executable: false, 
                            message: signalBulldozer.LsLocked,
                            new BalanceChange(0),
                            Signal,
                            Signal);
                    return new ExecutionResult(executable: true, 
                        message: null,
                        new BalanceChange(0),
                        Signal,
                        Signal);
                }
            }

            private Semaphore Signal => signalBulldozer.Signal;

            public RotateAction(SignalBulldozer signalBulldozer)
            {
                this.signalBulldozer = signalBulldozer;
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Reads the preview again right before acting, so nothing changes when the action
                // is not executable; the log line is still written in that case.
                var executionResult = EventualResult;

                Debug.LogFormat($"Rotating {Signal}");
                if (!executionResult.Executable)
                    return executionResult;

                // With more than one connection, the new direction is derived from the Rear
                // neighbour's azimuth relative to the signal and then reversed. With one
                // connection or none, the current direction is simply reversed.
                Signal.GridDirection = Signal.Connections.Count > 1
                    ? GridDirection.AzimuthToDirection(Signal.Rear.AzimuthFrom(Signal)).Opposite()
                    : Signal.GridDirection.Opposite();
                
                // Refreshes the sensor-implied signals on the current connections, then raises the
                // built event so listeners treat the rotated signal as newly placed.
                RefreshSensorImplicitSignals(Signal.Connections);
                Ctx.Deps.EventManager.TriggerOnSemaphoreBuilt(Signal);
                
                return executionResult;
            }
        }

        /// <summary>
        /// Upgrades a manual signal to an automatic one, swapping one manual item for one auto
        /// item.
        /// </summary>
        private class NextTypeAction : BuildingAmendmentAction
        {
            private readonly SignalBulldozer signalBulldozer;
            
            public override Type ActionType => Type.NextType;
            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.PrimaryAction;
            public override IBuildingItem AmendsBuildingOf => signalBulldozer.AutoSignalItem;
            public override bool BuildingOnly => true;
            public override string FontIcon => "\uF34C";
            public override ExecutionResult EventualResult
            {
                get
                {
                    if (!Signal.Active)
                        return new ExecutionResult(executable: false, 
                            message: Ctx.Deps.LocalizationController.LsInactive,
                            new BalanceChange(0),
                            Signal,
                            Signal);
                    if (Signal.Type != Semaphore.SemaphoreType.Manual)
                        return new ExecutionResult(executable: false, 
                            message: Ctx.Deps.LocalizationController.LsUpgradeNotInstalled,
                            new BalanceChange(0),
                            Signal,
                            Signal);                    
                    // Outside the editor, the AutomaticRouting research must be done; this case
                    // uses the same not-installed message as a wrong type.
                    if (!signalBulldozer.InEditor && !Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting))
                        return new ExecutionResult(executable: false, 
                            message: Ctx.Deps.LocalizationController.LsUpgradeNotInstalled,
                            new BalanceChange(0),
                            Signal,
                            Signal);

                    // Records +1 for the manual item and -1 for the auto item, so the signal gives
                    // back a manual item and takes an auto one.
                    var balanceChange = new BalanceChange(0);
                    balanceChange.UpdateInventoryChanges(signalBulldozer.ManualSignalItem, 1);
                    balanceChange.UpdateInventoryChanges(signalBulldozer.AutoSignalItem, -1);
                    return new ExecutionResult(executable: true, 
                        message: null,
                        balanceChange,
                        Signal,
                        Signal);
                }
            }

            private Semaphore Signal => signalBulldozer.Signal;

            public NextTypeAction(SignalBulldozer signalBulldozer)
            {
                this.signalBulldozer = signalBulldozer;
            }

            public override ExecutionResult ExecuteInternal()
            {
                Debug.LogFormat($"Changing {Signal} to {signalBulldozer.AutoSignalItem}");
                var executionResult = EventualResult;
                if (!executionResult.Executable)
                    return executionResult;

                // After the type switch, a route is guessed for the new automatic signal and the
                // board view redraws its direction before the built event fires.
                Signal.Type = Semaphore.SemaphoreType.Auto;
                Signal.CurrentRouteTo = Signal.GuessRouteTo();
                Signal.BoardSemaphore.RefreshDirection();

                Ctx.Deps.EventManager.TriggerOnSemaphoreBuilt(Signal);
                return executionResult;
            }
        }

        /// <summary>
        /// Downgrades an automatic signal to manual; unlike the upgrade, it needs no research.
        /// </summary>
        private class PreviousTypeAction : BuildingAmendmentAction
        {
            private readonly SignalBulldozer signalBulldozer;
            
            public override Type ActionType => Type.PreviousType;
            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.PrimaryAction;
            public override IBuildingItem AmendsBuildingOf => signalBulldozer.ManualSignalItem;
            public override bool BuildingOnly => true;
            public override string FontIcon => "\uF348";
            public override ExecutionResult EventualResult
            {
                get
                {
                    if (!Signal.Active)
                        return new ExecutionResult(executable: false, 
                            message: Ctx.Deps.LocalizationController.LsInactive,
                            new BalanceChange(0),
                            Signal,
                            Signal);
                    
                    if (Signal.Type != Semaphore.SemaphoreType.Auto)
                        return new ExecutionResult(executable: false, 
                            message: Ctx.Deps.LocalizationController.LsUpgradeNotInstalled,
                            new BalanceChange(0),
                            Signal,
                            Signal);
                    
                    // Mirrors the upgrade: +1 for the auto item and -1 for the manual item.
                    var balanceChange = new BalanceChange(0);
                    balanceChange.UpdateInventoryChanges(signalBulldozer.AutoSignalItem, 1);
                    balanceChange.UpdateInventoryChanges(signalBulldozer.ManualSignalItem, -1);
                    return new ExecutionResult(executable: true, 
                        message: null,
                        balanceChange,
                        Signal,
                        Signal);
                }
            }

            private Semaphore Signal => signalBulldozer.Signal;

            public PreviousTypeAction(SignalBulldozer signalBulldozer)
            {
                this.signalBulldozer = signalBulldozer;
            }

            public override ExecutionResult ExecuteInternal()
            {
                Debug.LogFormat($"Changing {Signal} to {signalBulldozer.ManualSignalItem}");
                var executionResult = EventualResult;
                if (!executionResult.Executable)
                    return executionResult;

                Signal.Type = Semaphore.SemaphoreType.Manual;
                // Clears the queued automatic routes and the perpetual route target, so no
                // automatic routing state stays on the manual signal.
                Signal.AutoRouteQueue.Clear();
                Signal.PerpetualAutoRouteTo = null;
                Signal.BoardSemaphore.RefreshDirection();

                Ctx.Deps.EventManager.TriggerOnSemaphoreBuilt(Signal);
                return executionResult;
            }
        }
    }
}
