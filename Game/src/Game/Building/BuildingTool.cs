/*
 * Chooses, each time the context changes, either a builder or a bulldozer under the mouse, and
 * turns the actions it evaluates into the tool's action list, binding the first Build action to
 * the primary input. A primary builder is given at construction. After a Grab action a second
 * builder is created for the grabbed object, and it becomes the candidate builder while Grabbed is
 * set. A multistage build keeps its origin grid point, so an IConnectorBuilder evaluates from that
 * origin to the current point. After an executed action the context is set again without cleared
 * bulldozers, and releasing a grabbed object either builds it back where it was grabbed or refunds
 * it and bulldozes it irreversibly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FMODUnity;
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building {
    /**
     * Tool for constructing connector objects, such as track, switches and bridges.
     */
    public class BuildingTool : AbstractConstructionTool
    {
        /// <summary>
        /// Builder passed to the constructor. It is the candidate whenever nothing is grabbed, and
        /// the only builder that can continue a multistage build; EmptyHandAction releases it and
        /// sets it to null.
        /// </summary>
        private IBuilder primaryBuilder;
        /// <summary>
        /// Grid point where the last multistage start or continuation ran; a non-null value means a
        /// multistage build is in progress.
        /// </summary>
        private Vector2? multiStageOrigin;
        /// <summary>
        /// Builder for the Grabbed object. It stays null until CreateBuilder finishes, and it is
        /// replaced only through the private SetContext overload, which clears the previous builder
        /// first.
        /// </summary>
        private IBuilder grabbedObjectBuilder;

        /// <summary>
        /// While something is grabbed, the grabbed builder is the candidate even when it is still
        /// null during creation, so the hand counts as empty until that builder arrives.
        /// </summary>
        private IBuilder CandidateBuilder => Grabbed == null ? primaryBuilder : grabbedObjectBuilder;
        public bool HasEmptyHand => CandidateBuilder == null;

        private bool BuildingInProgress => multiStageOrigin != null; 

        public IGrabbableModelObject? Grabbed { get; private set; }
        /// <summary>
        /// Balance change sent to the wallet when the grabbed object cannot be built back and is
        /// discarded; it comes from the GrabAction that grabbed it.
        /// </summary>
        public BalanceChange? GrabbedDiscardingRefund { get; private set; } 
        
        public BuildingTool(IBuilder builder)
        {
            primaryBuilder = builder;
        }

        public override Vector2 VisualizationPoint => Ctx.Deps.ConstructionController.ConstructionTool.GridPoint;

        public override void SetContext(Vector2 gridPoint, IList<IBulldozer> mousePointBulldozers,
            IList<IBulldozer> gridCellBulldozers)
        {
            // Passes the current grabbed builder along, so this override never replaces or clears
            // it.
            SetContext(gridPoint, mousePointBulldozers, gridCellBulldozers, grabbedObjectBuilder);
        }

        /// <summary>
        /// A different grabbed builder clears the old one first (which may build back or discard
        /// the grabbed object), then is stored before the base context update. Passing the same
        /// builder skips both steps.
        /// </summary>
        private void SetContext(Vector2 gridPoint, IList<IBulldozer> mousePointBulldozers, IList<IBulldozer> gridCellBulldozers, IBuilder grabbedObjectBuilder)
        {
            if (grabbedObjectBuilder != this.grabbedObjectBuilder)
            {
                if (this.grabbedObjectBuilder != null)
                {
                    ClearGrabbedObjectBuilder();   
                }
                this.grabbedObjectBuilder = grabbedObjectBuilder;
            }
            base.SetContext(gridPoint, mousePointBulldozers, gridCellBulldozers);
        }

        /// <summary>
        /// Precedence: a running multistage build keeps the primary connector builder; otherwise a
        /// held builder wins; otherwise an acting priority bulldozer still under the mouse;
        /// otherwise the fallback chain below.
        /// </summary>
        protected override void SelectConstructionWorker(out IBuilder? toBeBuilder, out IBulldozer? toBeBulldozer)
        {
            // continue multi construction
            if (multiStageOrigin != null)
            {
                // A primary builder that is not an IConnectorBuilder falls through to normal
                // selection even while an origin is set.
                if (primaryBuilder is IConnectorBuilder connectorBuilder)
                {
                    toBeBuilder = connectorBuilder;
                    toBeBulldozer = null;
                    return;
                }
            }
            
            var builderItem = CandidateBuilder?.BuildingItem;
            
            // if an held item is present, it takes over
            if (CandidateBuilder != null)
            {
                toBeBuilder = CandidateBuilder;
                // The bulldozer chosen next to a builder is only one whose AmendsBuilding accepts
                // the held item; RegisterBulldozerActions then adds just its amendments of that
                // item.
                toBeBulldozer = mousePointBulldozers.FirstOrDefault(b => b.AmendsBuilding(builderItem));
            }
            else if (actingBulldozer is IPriorityBulldozer && mousePointBulldozers.Contains(actingBulldozer))
            {
                // otherwise a special bulldozer takes precidence
                toBeBuilder = null;
                toBeBulldozer = actingBulldozer;
            }
            else
            {
                toBeBuilder = null;
                // first, a priority bulldozer from the mouse ("6) Bulldozer > track")  
                toBeBulldozer = mousePointBulldozers.OfType<IPriorityBulldozer>().FirstOrDefault()
                                // then, a mouse position bulldozer from the mouse
                                ?? mousePointBulldozers.FirstOrDefault() 
                                // finally, any bulldozer in the same grid cell as the mouse
                                ?? gridCellBulldozers.OfType<IPriorityBulldozer>().FirstOrDefault() ?? gridCellBulldozers.FirstOrDefault();   
            }
        }

        // The builder's Build action (a start, a continuation or a finish while a multistage build runs) is the
        // primary action; the builder's other actions (cancel, rotate, type cycling) follow it.
        protected override void RegisterBuilderActions(IBuilder builder)
        {
            // During a multistage build the evaluation spans from the origin to the current point;
            // a builder that is not an IConnectorBuilder yields null, so no actions are
            // registered.
            var constructionActions =
                !BuildingInProgress
                ? builder.EvaluateConstructionActions(GridPoint)
                : (builder as IConnectorBuilder)?.EvaluateConstructionActions(multiStageOrigin!.Value, GridPoint);

            // Only the first Build action becomes primary, and it is rebound to the primary input;
            // the other actions keep their own bindings.
            PrimaryAction = constructionActions?.FirstOrDefault(action => action.ActionType == ConstructionAction.Type.Build);
            if (PrimaryAction != null)
            {
                PrimaryAction.InputAction = Ctx.Deps.InputActions.GameControls.PrimaryAction;
                ConstructionActions.Add(PrimaryAction);
            }

            if (constructionActions != null)
            {
                // Comparing by reference keeps the primary action from being added twice.
                foreach (var action in constructionActions.Where(action => action != PrimaryAction))
                {
                    ConstructionActions.Add(action);
                }
            }
        }

        // The bulldozer that amends the held item offers its amendments of that item (a manual signal made auto).
        protected override void RegisterBulldozerActions(IBulldozer bulldozer)
        {
            foreach (var action in bulldozer.EvaluateConstructionActions(GridPoint).OfType<BuildingAmendmentAction>()
                         .Where(action => action.AmendsBuildingOf == CandidateBuilder?.BuildingItem))
            {
                ConstructionActions.Add(action);
            }
        }

        protected override void RegisterCommonActions()
        {
            base.RegisterCommonActions();
            // The empty-space action is offered only with nothing in hand and no acting bulldozer,
            // so it never competes with their actions for the secondary input.
            if (!HasEmptyHand)
            {
                return;
            }

            if (actingBulldozer != null)
            {
                return;
            }
            
            // The player setting chooses what the secondary input does on empty space; any other
            // setting value adds no action.
            var emptyHandAction = PlayerSettings.GetEmptySpaceSecondaryAction() switch
            {
                ActionReference.ActivateBulldozing => new ActivateBulldozingAction(),
                ActionReference.CloseConstruction => (ConstructionAction)new CloseConstructionAction(),
                _ => null,
            };
            
            if (emptyHandAction == null)
            {
                return;
            }
            emptyHandAction.InputAction = Ctx.Deps.InputActions.GameControls.SecondaryAction;
            ConstructionActions.Add(emptyHandAction);
        }

        public override void OnConstructionActionExecuted(ConstructionAction constructionAction, ConstructionAction.ExecutionResult result)
        {
            switch (constructionAction.OperationMode)
            {
                case ConstructionAction.Mode.SingleStage:
                    // Bulldozers that the action cleared are filtered out before the context is
                    // set again, so selection cannot pick a removed object.
                    var mousePointNonCleared = mousePointBulldozers.Where(bulldozer => !bulldozer.IsCleared).ToList();
                    var gridCellNonCleared = gridCellBulldozers.Where(bulldozer => !bulldozer.IsCleared).ToList();
                    
                    switch (constructionAction.ActionType)
                    {
                        case ConstructionAction.Type.Build: 
                            SetContext(GridPoint, mousePointNonCleared, gridCellNonCleared);
                            return;
                        // Grabbed is set to null before ClearGrabbedObjectBuilder, so that call
                        // only releases the builder; it neither builds the object back nor refunds
                        // it.
                        case ConstructionAction.Type.Cancel: // Empty Hand
                            Grabbed = null;
                            GrabbedDiscardingRefund = null;
                            ClearGrabbedObjectBuilder();
                            
                            // When the cancel returned a subject, the context is emptied and a
                            // coroutine later selects that object's own bulldozer. Otherwise the
                            // mouse-point bulldozers are passed as grid-cell bulldozers, which
                            // rank lowest in selection.
                            if (result.Subject != null)
                            {
                                SetContext(GridPoint, new List<IBulldozer>(), new List<IBulldozer>());
                                Ctx.Deps.GameController.StartCoroutine(ForceBuiltObjectBulldozer(result.Subject));
                            }
                            else
                            {
                                SetContext(GridPoint, new List<IBulldozer>(), mousePointBulldozers);
                            }
                            return;
                        case ConstructionAction.Type.Grab:
                            // This runs while Grabbed still holds any previously grabbed object,
                            // so that object is built back or refunded before the new one replaces
                            // it.
                            ClearGrabbedObjectBuilder();
                            Grabbed = (IGrabbableModelObject)result.Subject;
                            GrabbedDiscardingRefund = ((GrabAction)constructionAction).DiscardingRefund;
                            SetContext(GridPoint, mousePointNonCleared, gridCellNonCleared);

                            // The builder is created asynchronously and runs as a coroutine on the
                            // game controller; until it is done, CandidateBuilder is null and the
                            // hand counts as empty.
                            Ctx.Deps.GameController.StartCoroutine(CreateBuilder().AsIEnumerator());
                            return;
                    }
                    break;
                case ConstructionAction.Mode.MultiStageStart:
                case ConstructionAction.Mode.MultiStageContinuation:
                    // Each start or continuation moves the origin to the current point, so the
                    // next segment begins where the last one ended.
                    multiStageOrigin = GridPoint;
                    break;
                case ConstructionAction.Mode.MultiStageFinish:
                    multiStageOrigin = null;
                    // An acting bulldozer that the finishing step emptied is deselected and
                    // dropped, so it is not chosen again.
                    if (actingBulldozer is { IsCleared: true })
                    {
                        actingBulldozer.Deselect();
                        actingBulldozer = null;    
                    }
                    break;
            }
            
            // exclude acting bulldozer from registration as it is obsolete
            var newMousePointBulldozers = mousePointBulldozers.Where(bulldozer => !bulldozer.IsCleared).ToList();
            var newGridCellBulldozers = gridCellBulldozers.Where(bulldozer => !bulldozer.IsCleared).ToList();
            SetContext(GridPoint, newMousePointBulldozers, newGridCellBulldozers);
        }

        private IEnumerator ForceBuiltObjectBulldozer(IModelObject builtObject)
        {
            // Waits until the object has a board object, or until WaitUntilWithTimeout gives up
            // after the limit passed to it.
            yield return new WaitUntilWithTimeout(() => builtObject.BoardObject != null, 1); 

            // If the board object appeared, its IBulldozer component becomes the only mouse-point
            // bulldozer; otherwise the current mouse-point bulldozers are kept.
            IList<IBulldozer> mousePointBulldozers = builtObject.BoardObject != null 
                ? new List<IBulldozer>{ builtObject.BoardObject.GameObject.GetComponent<IBulldozer>() }
                : this.mousePointBulldozers;
            SetContext(GridPoint, mousePointBulldozers, new List<IBulldozer>());
        }

        private async Task CreateBuilder()
        {
            // Looks up the building item for the grabbed object, awaits a builder for it, and
            // initializes that builder with the object at the current grid point.
            var builder = await Ctx.Deps.ConstructionController.CreateBuilder(Ctx.Deps.BuildingItemRepository.GetItem(Grabbed));
            builder.InitWith(Grabbed, GridPoint);
            // Installing through the overload clears any earlier grabbed builder before this one
            // is stored.
            SetGrabbedObjectBuilder(builder);
        }

        private void SetGrabbedObjectBuilder(IBuilder? builder)
        {
            SetContext(GridPoint, mousePointBulldozers, gridCellBulldozers, builder);
        }

        /// <summary>
        /// If an object is grabbed, it tries to build it back at GrabbedFrom with the first Build
        /// action of the grabbed builder. This happens only when that action is predicted
        /// executable, and it counts only if the controller's execution also reports it executable.
        /// In every other case the refund goes to the wallet and the object is bulldozed
        /// irreversibly. Whatever happens, the builder is handed back to the controller and
        /// forgotten.
        /// </summary>
        private void ClearGrabbedObjectBuilder()
        {
             if (Grabbed != null)
             {
                var executed = false;
                var grabbedFrom = Grabbed.GrabbedFrom;
                var constructionAction = grabbedFrom != null && grabbedObjectBuilder != null
                    ? grabbedObjectBuilder.EvaluateConstructionActions(grabbedFrom.Value).FirstOrDefault(action => action.ActionType == ConstructionAction.Type.Build) 
                    : null;
                
                if (constructionAction is { EventualResult: { Executable: true } })
                {
                   executed = Ctx.Deps.ConstructionController.Execute(constructionAction).Executable;
                }
                
                if (!executed)
                {
                    Ctx.Deps.GameControllers.Wallet.UpdateWallet(GrabbedDiscardingRefund);
                    Grabbed.OnBulldozedIrreversibly();
                }
             }
            Ctx.Deps.ConstructionController.ClearBuilder(grabbedObjectBuilder);
            grabbedObjectBuilder = null;
        }

        /// <summary>
        /// The grabbed builder is cleared while Grabbed is still set, so the held object is built
        /// back or refunded before the grab state is reset.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            ClearGrabbedObjectBuilder();
            Grabbed = null;
            GrabbedDiscardingRefund = null;
            primaryBuilder?.Deselect();
            multiStageOrigin = null;
        }
        
        public override string ToString()
        {
            return $"{base.ToString()}; primary: {primaryBuilder}; grabbed: {grabbedObjectBuilder?.ToString() ?? "-"} for {Grabbed?.ToString() ?? "-"}";
        }

        /// <summary>
        /// Drop action: resets the tool, releases and forgets the primary builder and any grabbed
        /// builder, then restores the mouse-point bulldozers that were under the cursor before the
        /// reset.
        /// </summary>
        private class EmptyHandAction : ConstructionAction
        {
            public override Type ActionType => Type.EmptyHand;
            public override Mode OperationMode => Mode.SingleStage;
            public override string FontIcon => "\uF00D";

            /// <summary>
            /// The predicted result is always executable with a zero balance change.
            /// </summary>
            public override ExecutionResult EventualResult => new(true, null, new BalanceChange(0), null, null);

            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.SecondaryAction;
            public override CachedLocalizedString ActionDescription { get; } = "Drop";
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/cancel");

            private readonly BuildingTool buildingTool;

            public EmptyHandAction(BuildingTool buildingTool)
            {
                this.buildingTool = buildingTool;
            }

            public override ExecutionResult ExecuteInternal()
            {
                // Copied before Clear, so the bulldozers under the mouse can be passed back to
                // SetContext afterwards.
                List<IBulldozer> mousePointBulldozers = buildingTool.mousePointBulldozers.ToList();
                buildingTool.Clear();
                Ctx.Deps.ConstructionController.ClearBuilder(buildingTool.primaryBuilder);
                buildingTool.primaryBuilder = null;
                buildingTool.SetGrabbedObjectBuilder(null);
                buildingTool.SetContext(buildingTool.GridPoint, mousePointBulldozers, new List<IBulldozer>());
                buildingTool.isCleared = false;
                return EventualResult;
            }
        }

        /// <summary>
        /// Switches the construction controller into bulldozing at no cost. RegisterCommonActions
        /// rebinds it to the secondary input, replacing its initial binding.
        /// </summary>
        private class ActivateBulldozingAction : ConstructionAction
        {
            public override Type ActionType => Type.Other;
            public override Mode OperationMode => Mode.SingleStage;
            public override string FontIcon => "\uE2B1";
            public override ExecutionResult EventualResult => new(true, null, new BalanceChange(0), null, null);
            public override ExecutionResult ExecuteInternal()
            {
                Ctx.Deps.ConstructionController.ActivateBulldozing();
                return EventualResult;
            }

            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.ConstructionControls.BuildingBottomBarBulldozeTool;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/bulldoze_activate");

            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsActivateBulldozingTool;
        }

        /// <summary>
        /// Typed as Cancel; executing it switches the game mode to Routing at no cost.
        /// </summary>
        private class CloseConstructionAction : ConstructionAction
        {
            public override Type ActionType => Type.Cancel;
            public override Mode OperationMode => Mode.SingleStage;
            public override string FontIcon => "\uF00D";
            public override ExecutionResult EventualResult => new(true, null, new BalanceChange(0), null, null);
            public override ExecutionResult ExecuteInternal()
            {
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                return EventualResult;
            }

            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.SecondaryAction;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/UI/build_close");

            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsCloseConstruction;
        }

        /// <summary>
        /// Wraps a bulldozer action and mirrors its type, mode, icon, sound, description and
        /// predicted result, but binds to the section-bulldoze input. Executing it turns on one-off
        /// bulldozing and then runs the wrapped action through the controller; it returns the
        /// wrapped action's predicted result, not the result of that execution.
        /// </summary>
        private class StartBulldozingSectionAction : ConstructionAction
        {
            private ConstructionAction bulldozerAction;

            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.ConstructionControls.ConstructionBulldozeSection;
            
            public StartBulldozingSectionAction(ConstructionAction bulldozerAction)
            {
                this.bulldozerAction = bulldozerAction;
            }

            public override Type ActionType => bulldozerAction.ActionType;
            
            public override Mode OperationMode => bulldozerAction.OperationMode;
            
            public override string FontIcon => bulldozerAction.FontIcon; 
            
            public override EventReference SuccessSound => bulldozerAction.SuccessSound;
            
            public override CachedLocalizedString ActionDescription => bulldozerAction.ActionDescription;
            
            public override ExecutionResult EventualResult => bulldozerAction.EventualResult;

            public override ExecutionResult ExecuteInternal()
            {
                Ctx.Deps.ConstructionController.ActivateOneOffBulldozing();
                Ctx.Deps.ConstructionController.Execute(bulldozerAction);
                return EventualResult;
            }
        }
    }
}
