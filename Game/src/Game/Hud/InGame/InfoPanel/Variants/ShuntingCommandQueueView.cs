/*
 * Draws a ShuntingCommandQueueModel's placeables into a holder object and sets a hint text. Init
 * draws once, and each UI update redraws when the model's Dirty flag is set. ReplicateCommands is
 * async: it clears the holder, then places the currently executed placeable with a spacer after
 * it, then the queued ones in order, awaiting each placement. Finally it picks one hint message by
 * priority. A flag keeps two redraws from overlapping, and the remove and clear buttons forward to
 * the model's callbacks.
 */
using System.Collections.Generic;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Shunting;
using TMPro;
using UnityEngine;
using Utils;
using Game.Context;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    /**
     * Shows and controls the shunting command queue
     */
    public class ShuntingCommandQueueView : InfoPanelView
    {
        [Header("UI Elements")]
        
        [SerializeField] private GameObject commandQueueHolder;
        [SerializeField] private TextMeshProUGUI hintText;
        [SerializeField] private GameObject clearButton;
        [Space]
        [SerializeField] private GameObject currentlyExecutedCommandSpacer;

        [Header("Localizations")]
        
        [SerializeField] private CachedLocalizedString lsNoShuntingCircuitAhead;
        [SerializeField] private CachedLocalizedString lsNoPathToSignal;
        [SerializeField] private CachedLocalizedString lsNoIssuesFound;
        [SerializeField] private CachedLocalizedString lsNoShuntingCircuitOccurred;

        public GameObject ClearButton => clearButton;
        
        //Commands that are already replicated and are being shown
        private readonly List<GameObject> shownCommands = new List<GameObject>();

        private ShuntingCommandQueueModel shuntingCommandQueueModel;
        /// <summary>
        /// True from the start of ReplicateCommands until its end; each await yields, so an update
        /// can reach ReplicateCommands again in between.
        /// </summary>
        private bool commandReplicationInProgress;

        public override void Init(InfoPanelModel model)
        {
            base.Init(model);
            shuntingCommandQueueModel = (ShuntingCommandQueueModel) model;
            ReplicateCommands();
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            if (shuntingCommandQueueModel.Dirty)
            {
                // The flag is cleared before redrawing, so a change made during the redraw sets it
                // again and is picked up later.
                shuntingCommandQueueModel.Dirty = false;
                ReplicateCommands();
            }
        }

        private async void ReplicateCommands()
        {
            // A second rebuild is deferred while one is running; Dirty is set again so the change
            // is redrawn on a later update.
            if (commandReplicationInProgress)
            {
                shuntingCommandQueueModel.Dirty = true;
                return;
            }
            commandReplicationInProgress = true;
            // Destroying the holder's children also removes the spacer and the current command's
            // object, which shownCommands never held.
            if (commandQueueHolder.transform.childCount > 0)
            {
                commandQueueHolder.transform.DestroyChildren();
                shownCommands.Clear();
            }

            if (shuntingCommandQueueModel.CurrentlyExecutedPlaceable != null)
            {
                // Each placement is awaited, so the objects appear in order: current command,
                // spacer, then the queue; the spacer exists only when there is a current command.
                await Ctx.Deps.PlaceableController.PlaceTask(shuntingCommandQueueModel.CurrentlyExecutedPlaceable, Vector3.zero, commandQueueHolder);
                Instantiate(currentlyExecutedCommandSpacer, commandQueueHolder.transform);
            }

            for (var i = 0; i < shuntingCommandQueueModel.CommandPlaceables.Count; i++)
            {
                GameObject shownCommand = await Ctx.Deps.PlaceableController
                    .PlaceTask(shuntingCommandQueueModel.CommandPlaceables[i], Vector3.zero, commandQueueHolder);
                shownCommands.Add(shownCommand);
            }

            // Priority is no path to signal, then no shunting circuit on the way, then none ahead,
            // then no issues; only the first two messages get ReplaceHighlight.
            if (shuntingCommandQueueModel.NoPathToSignal)
            {
                hintText.text = lsNoPathToSignal.GetLocalizedString().ReplaceHighlight();
            }
            else if (shuntingCommandQueueModel.NoShuntingCircuitOccured)
            {
                hintText.text = lsNoShuntingCircuitOccurred.GetLocalizedString().ReplaceHighlight();
            }
            else if (shuntingCommandQueueModel.NoShuntingCircuitAhead)
            {
                hintText.text = lsNoShuntingCircuitAhead.GetLocalizedString();
            }
            else
            {
                hintText.text = lsNoIssuesFound.GetLocalizedString();
            }
            // Cleared only after the hint is written; a Dirty flag set meanwhile then triggers the
            // next redraw.
            commandReplicationInProgress = false;
        }
        
        public void RemoveLastCommand()
        {
            shuntingCommandQueueModel.RemoveLastCommand();
        }

        public void ClearCommandQueue()
        {
            shuntingCommandQueueModel.ClearCommandQueue();
        }
    }
}
