/*
 * Opens a focus view for editing a train's shunting queue. A ShuntingQueueEditor is created from
 * the train's acting signal ahead, a train sprite is shown when the train has a board
 * representation, and the shunting shortcut closes the view. On Destroy it tears down the editor
 * and then inspects the queue. A standing train whose first command detaches the loco at its
 * current signal has that command started at once. Otherwise a train stopped at a signal with
 * commands queued gets the stopped-at-signal event raised again.
 */
using System.Linq;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Railroad;
using Game.Shunting.DetachLoco;
using Game.Train;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.FocusViews
{
    public class TrainShuntingQueueFocusView : FocusView<Train.Train>
    {
        private ShuntingCommandQueueModel shuntingCommandQueueModel;
        private ShuntingCommandPlaceableFactory commandPlaceableFactory;
        private ShuntingQueueEditor editor;

        public ShuntingQueueEditor Editor => editor;

        public override bool ZoomToPlaceables => false;
        public override bool TimeHiddenForFocusView => true;

        public override Bounds CameraBoundingBox => default;

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            // Subscribed here and removed in Destroy; the two must stay paired, or the handler
            // would outlive the view.
            Ctx.Deps.InputActions.GameControls.TrainBottomBarShunting.performed += Hide;
            editor = new ShuntingQueueEditor(Model.ShuntingQueue,
                OnQueueEdited, Model.ActingSignalAhead, train: Model);

            editor.RefreshPlaceables();

            if (Model.BoardTrain != null)
            {
                placeableGroup.Add(new TrainSpritePlaceable(Model));
            }
        }

        /// <summary>
        /// The shortcut closes the view only while the active bottom bar is the shunting queue bar
        /// for this same train; otherwise it is ignored.
        /// </summary>
        private void Hide(InputAction.CallbackContext obj)
        {
            if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is not ShuntingQueueFocusBottomBarPlaceable bottomBarModel || bottomBarModel.Train != Model)
            {
                return;
            }

            Ctx.Deps.FocusViewController.HideView();
        }

        /// <summary>
        /// Left empty, since the editor requires a callback and this view has nothing to do after
        /// an edit.
        /// </summary>
        private void OnQueueEdited()
        {
        }

        /// <summary>
        /// HandleDetachLoco runs before HandleTrainStoppedAtSignal. When it starts a detach
        /// command, CurrentlyExecuted becomes non-null, so the signal event that follows is
        /// skipped.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            editor?.Destroy();
            HandleDetachLoco();
            HandleTrainStoppedAtSignal();
            Ctx.Deps.InputActions.GameControls.TrainBottomBarShunting.performed -= Hide;
        }

        private void HandleTrainStoppedAtSignal()
        {
            if (editor.Empty)
            {
                return;
            }

            if (Model.ShuntingQueue.CurrentlyExecuted != null)
            {
                return;
            }

            if (Model?.HeadsTowards is not Semaphore signal)
            {
                return;
            }

            // Speeds below 0.01 count as stopped here, while HandleDetachLoco below requires a
            // speed of exactly zero or less.
            if (Model.CurrentSpeed >= 0.01f)
            {
                return;
            }

            if (!Model.StopReasons.Contains(StopReason.Semaphore))
            {
                return;
            }

            Ctx.Deps.EventManager.TriggerTrainStoppedAtSignal(Model, signal, false);
        }

        private void HandleDetachLoco()
        {
            if (editor.Empty)
            {
                return;
            }

            if (Model.ShuntingQueue.CurrentlyExecuted != null)
            {
                return;
            }

            if (!Model.ShuntingQueue.Queue.Any())
            {
                return;
            }

            if (Model.ShuntingQueue.Queue.Peek() is not DetachLocoShuntingCommand detachLoco)
            {
                return;
            }

            // The detach target must be the signal the train heads towards or backs away from; any
            // other signal leaves the command queued.
            if (Model.HeadsTowards != detachLoco.DetachTowards && Model.BacksFrom != detachLoco.DetachTowards)
            {
                return;
            }

            if (Model.CurrentSpeed > 0f)
            {
                return;
            }

            // The command is removed from the queue, marked as executing, then triggered, so it is
            // not executed twice when the queue advances.
            Model.ShuntingQueue.Queue.Dequeue();
            Model.ShuntingQueue.SetCurrentlyExecuted(detachLoco,null);
            detachLoco.Trigger(ref Model, null);
        }

        public override BottomBarPlaceable DefaultBottomBarModel =>
            new ShuntingQueueFocusBottomBarPlaceable(Model);
    }
}
