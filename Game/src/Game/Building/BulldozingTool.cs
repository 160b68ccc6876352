/*
 * Chooses a bulldozer under or near the mouse and registers its removal actions, with a preferred
 * action as primary on the primary input, and it tracks multistage section bulldozing. On a
 * multistage start it records the origin point and the connector bulldozers present there, so
 * selection can keep using one of them as the mouse moves away. While the operation runs,
 * connector bulldozers evaluate from the origin to the current point. After an executed action the
 * context is set again without cleared bulldozers, and outside a multistage operation a deactivate
 * action takes the secondary input if nothing else uses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building
{
    /**
     * Tool for deleting connector objects, such as track, switches and bridges.
     */
    public class BulldozingTool: AbstractConstructionTool
    {
        /// <summary>
        /// Grid point where a multistage bulldoze started; a non-null value means the operation is
        /// in progress.
        /// </summary>
        private Vector2? multiStageOrigin;
        /// <summary>
        /// Connector bulldozers found at the mouse point or in its grid cell when the multistage
        /// operation started. As a set, it ignores a bulldozer that appears in both lists.
        /// </summary>
        private readonly ISet<IConnectorBulldozer> multiStageOriginBulldozers = new HashSet<IConnectorBulldozer>(); 

        private bool BulldozingInProgress => multiStageOrigin != null;

        public override Vector2 VisualizationPoint
        {
            get
            {
                // On a bending connection the point snaps to the closest point on its bending
                // line; the flag passed is true while the current tool's primary action is a
                // multistage start or finish.
                if (ConstructionPlace is IBendingConnection bendingConnection)
                {
                    return bendingConnection.BendingLine.ClosestPoint(InteractionGridPoint,
                        Ctx.Deps.ConstructionController.ConstructionTool.PrimaryAction is
                            { OperationMode: ConstructionAction.Mode.MultiStageStart or ConstructionAction.Mode.MultiStageFinish });
                } 
                
                // Otherwise it uses the selected place's board position in grid space, or the raw
                // interaction point when nothing is selected.
                return ConstructionPlace != null
                    // a track previously selected no longer has actual mouse focus
                    ? Ctx.Deps.GameGrid.ToGridSpace(ConstructionPlace.BoardObject.Position)
                    : InteractionGridPoint;
            }
        }

        /// <summary>
        /// Recomputed on each read from the input controller's world-space interaction position.
        /// </summary>
        private Vector2 InteractionGridPoint => Ctx.Deps.GameGrid.
            ToGridSpace(Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());


        protected override void SelectConstructionWorker(out IBuilder? toBeBuilder, out IBulldozer? toBeBulldozer)
        {
            toBeBuilder = null;
            // Outside a multistage operation, an acting priority bulldozer under the mouse keeps
            // precedence.
            if (multiStageOrigin == null)
            {
                if (actingBulldozer is IPriorityBulldozer && mousePointBulldozers.Contains(actingBulldozer))
                {
                    toBeBulldozer = actingBulldozer;
                }
                else
                {
                    // If possible, the current construction segment determines the bulldozer to consider, if there is no such segment we 
                    // prioritize a bulldozer directly pointed at by the mouse. Next comes a priority bulldozer from the grid cell the mouse is in, 
                    // ...then its acting bulldozer...
                    var priorityMouseBulldozer = mousePointBulldozers.OfType<IPriorityBulldozer>().FirstOrDefault();
                    if (priorityMouseBulldozer != null)
                    {
                        toBeBulldozer = priorityMouseBulldozer;
                    }
                    else if (actingBulldozer != null && mousePointBulldozers.Contains(actingBulldozer))
                    {
                        toBeBulldozer = actingBulldozer;
                    }
                    else
                    {
                        // ...then, some bulldozer directly pointed at by the mouse...
                        toBeBulldozer = mousePointBulldozers.FirstOrDefault()
                                         // ... and last, some bulldozer from the grid cell the mouse is in.
                                        ?? gridCellBulldozers.OfType<IPriorityBulldozer>().FirstOrDefault() ?? gridCellBulldozers.FirstOrDefault();
                    }
                }
            }
            else
            {
                // During a multistage operation, the acting bulldozer is kept while it is under
                // the mouse or in its cell. Otherwise an origin bulldozer found at the current
                // position is used, and failing that the acting bulldozer again, so moving away
                // alone does not drop the selection.
                if (mousePointBulldozers.Contains(actingBulldozer) || gridCellBulldozers.Contains(actingBulldozer))
                {
                    toBeBulldozer = actingBulldozer;
                }
                else
                {
                    toBeBulldozer = mousePointBulldozers.Intersect(multiStageOriginBulldozers).FirstOrDefault()
                        ?? gridCellBulldozers.Intersect(multiStageOriginBulldozers).FirstOrDefault();
                    if (toBeBulldozer == null)
                    {
                        toBeBulldozer = actingBulldozer;
                    }
                }
            }
        }

        protected override void RegisterBulldozerActions(IBulldozer? bulldozer)
        {
            // A null bulldozer, or one that is not an IConnectorBulldozer during a multistage
            // operation, yields no actions.
            var constructionActions = 
                !BulldozingInProgress
                ? bulldozer?.EvaluateConstructionActions(GridPoint)
                : (bulldozer as IConnectorBulldozer)?.EvaluateConstructionActions(multiStageOrigin!.Value, GridPoint);

            // PreferredBulldozingAction picks the primary action from the list, and that action is
            // rebound to the primary input.
            PrimaryAction = PreferredBulldozingAction(constructionActions);
            if (PrimaryAction != null)
            {
                PrimaryAction.InputAction = Ctx.Deps.InputActions.GameControls.PrimaryAction;
                ConstructionActions.Add(PrimaryAction);
            }
                
            if (constructionActions != null)
            {
                // Besides the primary action, only Bulldoze, SectionBulldoze, Cancel and Other
                // actions are registered; every other type is dropped.
                foreach (var action in constructionActions
                             .Where(action => action != PrimaryAction && action.ActionType is 
                                 ConstructionAction.Type.Bulldoze or ConstructionAction.Type.SectionBulldoze 
                                 or ConstructionAction.Type.Cancel or ConstructionAction.Type.Other))
                {
                    ConstructionActions.Add(action);
                }
            }
        }

        protected override void RegisterCommonActions()
        {
            base.RegisterCommonActions();
            if (BulldozingInProgress)
            {
                return;
            }

            // If any registered action already uses the secondary input, nothing more is added.
            if (ConstructionActions.Any(action => 
                    action.InputAction == Ctx.Deps.InputActions.GameControls.SecondaryAction))
            {
                return;
            }

            // no such action was registered due to missing bulldozer or not-bulldozable objects
            ConstructionActions.Add(new DeactivateBulldozingAction());
        }
        
        public override void OnConstructionActionExecuted(ConstructionAction constructionAction, ConstructionAction.ExecutionResult result)
        {
            switch (constructionAction.OperationMode)
            {
                case ConstructionAction.Mode.MultiStageStart:
                    multiStageOrigin = GridPoint;
                    multiStageOriginBulldozers.Clear();
                    // The origin set is filled from the bulldozers present at the start point, in
                    // both the mouse-point and the grid-cell lists.
                    mousePointBulldozers.OfType<IConnectorBulldozer>()
                        .ForEach(connectorBulldozer => multiStageOriginBulldozers.Add(connectorBulldozer));
                    gridCellBulldozers.OfType<IConnectorBulldozer>()
                        .ForEach(connectorBulldozer => multiStageOriginBulldozers.Add(connectorBulldozer));
                    break;
                case ConstructionAction.Mode.MultiStageFinish:
                    multiStageOrigin = null;
                    multiStageOriginBulldozers.Clear();
                    // An acting bulldozer that the finishing step emptied is deselected and
                    // dropped, so it is not chosen again.
                    if (actingBulldozer.IsCleared)
                    {
                        actingBulldozer.Deselect();
                        actingBulldozer = null;    
                    }
                    break;
                case ConstructionAction.Mode.SingleStage:
                    break;
            }
            
            // exclude acting bulldozer from registration as it is obsolete
            var newMousePointBulldozers = mousePointBulldozers.Where(bulldozer => !bulldozer.IsCleared).ToList();
            var newGridCellBulldozers = gridCellBulldozers.Where(bulldozer => !bulldozer.IsCleared).ToList();
            SetContext(GridPoint, newMousePointBulldozers, newGridCellBulldozers);
        }

        public override void Clear()
        {
            base.Clear();
            // Also forgets the multistage origin and its bulldozers, so the next selection starts
            // with no operation in progress.
            multiStageOrigin = null;
            multiStageOriginBulldozers.Clear();
        }
        
        /// <summary>
        /// Fills the secondary-input slot; executing it turns bulldozing off through the
        /// construction controller at no cost.
        /// </summary>
        private class DeactivateBulldozingAction : ConstructionAction
        {
            public override Type ActionType => Type.Other;
            public override Mode OperationMode => Mode.SingleStage;
            public override string FontIcon => "\uE2B3";
            public override ExecutionResult EventualResult => new(true, null, new BalanceChange(0), null, null);

            public override ExecutionResult ExecuteInternal()
            {
                Ctx.Deps.ConstructionController.DeactivateBulldozing();
                return EventualResult;
            }

            public override InputAction InputAction { get; set; } = Ctx.Deps.InputActions.GameControls.SecondaryAction;
            public override CachedLocalizedString ActionDescription { get; } = Ctx.Deps.LocalizationController.LsDeactivateBulldozingTool;
            public override EventReference SuccessSound { get; } = FMODUnity.RuntimeManager.PathToEventReference("event:/Dispatcher board/construction/bulldoze_deactivate");
        }
    }
}
