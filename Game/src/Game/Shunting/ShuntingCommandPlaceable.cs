/*
 * Turns a shunting command into a board placeable that sits on a semaphore and carries its phase,
 * validity and highlight state. The view reads that state and sends hover and click input back.
 * The non-generic base holds the signal the command runs on, an optional next signal and an
 * ordinal, and asks the interlocking for a route between the two signals to draw. The generic
 * subclass wraps the typed command and derives its placing position and border colour from that
 * state. It subscribes to three event-manager events when it is built, and Destroy must run to
 * unsubscribe them.
 */
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Game.Shunting
{
    public abstract class ShuntingCommandPlaceable : AddressablePlaceable
    {
        /// <summary>
        /// Null means the command shows no number, and a null ordinal never equals the int passed
        /// to OnCommandHighlighted.
        /// </summary>
        public int? OrdinalNumber { get; set; }

        protected ShuntingCommandPlaceable(Semaphore executedOn, string address, string uuid = null) : base(address, uuid)
        {
            ExecutedOn = executedOn;
        }

        public Semaphore ExecutedOn { get; }

        /// <summary>
        /// When null, GetVisualizationPath returns an empty route and PlacingPosition falls back to
        /// ExecutedOn.
        /// </summary>
        protected Semaphore NextSignal { get; set; }

        public IShuntingCommandPlaceable.EPhase Phase { get; set; }

        public virtual bool HasConfiguration => false;

        public virtual List<Node> GetVisualizationPath()
        {
            if (ExecutedOn == null || NextSignal == null)
                return new List<Node>();
            // Only the first path the interlocking returns from ExecutedOn to the next signal's
            // ActingFrom node is used; the boolean flags are passed as they stand.
            var path = Context.Ctx.Deps.Interlocking.GetPossiblePaths(ExecutedOn, NextSignal.ActingFrom, false, true, true).FirstOrDefault();
            if (path == null)
            {
                Debug.Log("Visualization path from " + ExecutedOn.Name + " to " + NextSignal.Name + " Could not be found");
                // Returns an empty list instead of null, so callers can iterate the result without
                // a check.
                return new List<Node>();
            }
            return path.Route;
        }
    }

    public abstract class ShuntingCommandPlaceable<TShuntingCommand> : ShuntingCommandPlaceable, IShuntingCommandPlaceable, IAutoPositionPlaceable where TShuntingCommand : IShuntingCommand
    {
        public override bool UsingCanvas => true;
        
        /// <summary>
        /// Starts from the scaled grid point of the next signal, or of ExecutedOn when there is
        /// none, and steps 48 units (96 / 2) back against that signal's grid direction.
        /// </summary>
        public virtual Vector3 PlacingPosition => NextSignal == null
            ? GameBoard.ScalePoint(ExecutedOn.GridPoint, 0.5f) - (Vector3)ExecutedOn.GridDirection.AsVector.normalized * 96f / 2f
            : GameBoard.ScalePoint(NextSignal.GridPoint, 0.5f) - (Vector3)NextSignal.GridDirection.AsVector.normalized * 96f / 2f;
        
        public bool InLinearQueueView { get; set; } = false;
        
        public bool Valid { get; set; }
        
        public bool Highlighted { get; set; }

        /// <summary>
        /// Returns whether an advance panel for this shunting command should be shown.
        /// </summary>
        public virtual bool AdvancePanelShown => false;

        public TShuntingCommand ShuntingCommand { get; }

        public Color Color
        {
            get
            {
                // An invalid command shows the critical colour in any phase. Otherwise, for
                // example, an Enqueued command shows SurfaceContentColor and switches to
                // ContentHighlightColor while highlighted, and a highlighted Candidate uses the
                // pressed colour. Any other phase value throws.
                if (!Valid)
                    return Context.Ctx.Deps.Colors.ContentCriticalColor;
                switch (Phase)
                {
                    case IShuntingCommandPlaceable.EPhase.Candidate:
                        return Highlighted ? Context.Ctx.Deps.Colors.ContentPressedColor : Context.Ctx.Deps.Colors.ContentHighlightColor;
                    
                    case IShuntingCommandPlaceable.EPhase.Enqueued:
                        return Highlighted ? Context.Ctx.Deps.Colors.ContentHighlightColor : Context.Ctx.Deps.Colors.SurfaceContentColor;
                    
                    case IShuntingCommandPlaceable.EPhase.Executing:
                        return Highlighted ? Context.Ctx.Deps.Colors.ContentHighlightColor : Context.Ctx.Deps.Colors.ContentPositiveColor;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected ShuntingCommandPlaceable(TShuntingCommand shuntingCommand, Semaphore executedOn, Semaphore nextSignal, IShuntingCommandPlaceable.EPhase phase, string address, string uuid = null) : base (executedOn, address, uuid)
        { 
            ShuntingCommand = shuntingCommand;
            Phase = phase;
            NextSignal = nextSignal;
            // Only candidates start valid; other phases keep Valid at its default false until it
            // is set from outside, so they show the critical colour until then.
            if (Phase == IShuntingCommandPlaceable.EPhase.Candidate)
            {
                Valid = true;
            }

            Highlighted = false;
            // Each of these three subscriptions is removed in Destroy; a placeable dropped without
            // Destroy keeps receiving these events.
            Context.Ctx.Deps.EventManager.ShuntingCommandHighlighted += OnCommandHighlighted;
            Context.Ctx.Deps.EventManager.ShuntingCommandHighlightCleared += OnCommandHighlightsCleared;
            Context.Ctx.Deps.EventManager.ShuntingCommandExecuted += OnShuntingCommandExecuted;
        }
        
        public override void Destroy()
        {
            Context.Ctx.Deps.EventManager.ShuntingCommandHighlighted -= OnCommandHighlighted;
            Context.Ctx.Deps.EventManager.ShuntingCommandHighlightCleared -= OnCommandHighlightsCleared;
            Context.Ctx.Deps.EventManager.ShuntingCommandExecuted -= OnShuntingCommandExecuted;
            base.Destroy();
        }

        private void OnCommandHighlighted(int ordinalNumber)
        {
            // This only ever sets the flag; it is cleared by the highlight-cleared event or by
            // OnHighlightEnd.
            if (OrdinalNumber == ordinalNumber && !Highlighted)
            {
                Highlighted = true;
            }
        }
        
        private void OnCommandHighlightsCleared()
        {
            Highlighted = false;
        }

        private void OnShuntingCommandExecuted(Train.Train train)
        {
        }

        public event IShuntingCommandPlaceable.ClickHandler PrimaryAction;
        public event IShuntingCommandPlaceable.ClickHandler SecondaryAction;
        public event IShuntingCommandPlaceable.PointerEnterHandler OnPointerEnter;
        public event IShuntingCommandPlaceable.PointerExitHandler OnPointerExit;
        
        public virtual void OnHighlight()
        {
            Highlighted = true;
            Context.Ctx.Deps.EventManager.TriggerInteractableElementHovered(GameObject.GetComponent<IInteractable>());
            OnPointerEnter?.SafeInvoke(OrdinalNumber, this);
        }

        public virtual void OnHighlightEnd()
        {
            Highlighted = false;
            Context.Ctx.Deps.EventManager.TriggerInteractableElementHovered(null);
            OnPointerExit?.SafeInvoke(this);
        }
        
        public virtual bool OnPrimaryAction()
        {
            // True means a subscriber received the command; ShuntingCommandView inverts this
            // result and plays its click sound only when this returns true.
            if (PrimaryAction == null) return false;
            PrimaryAction?.SafeInvoke(ShuntingCommand);
            return true;
        }

        public virtual bool OnSecondaryAction()
        {
            if (SecondaryAction == null) return false;
            SecondaryAction?.SafeInvoke(ShuntingCommand);
            return true;
        }

        /// <summary>
        /// Subclasses override this to handle the middle-button configure click; the base reports
        /// it as not handled.
        /// </summary>
        public virtual bool OnConfigureAction()
        {
            return false;
        }
    }
}
