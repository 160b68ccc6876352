/*
 * Drives editing of a shunting queue in a focus view. It draws the executing and queued commands,
 * the track they cover, shunting-circuit markers and clickable candidate commands, and keeps a
 * queue info panel in step. The constructor opens the info panel, and RefreshPlaceables rebuilds
 * every placeable from scratch. Each edit (clicking a candidate, the secondary action on a queued
 * command, and the clear or remove-last actions handed to the panel) goes through the placeable
 * factory, tells the panel model it changed, rebuilds, then calls the owner's callback. Destroy
 * removes the placeables, the hover preview and the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.ShuntingQueue;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Railroad;
using Game.Shunting;
using ShuntingQueue = Game.Train.ShuntingQueue;
using UnityEngine;

namespace Game.FocusViews
{
    public class ShuntingQueueEditor
    {
        private readonly ShuntingCommandQueueModel shuntingCommandQueueModel;
        private readonly ShuntingCommandPlaceableFactory commandPlaceableFactory;
        private readonly Action onQueueEditedCallback;

        /// <summary>
        /// Holds everything drawn by the latest rebuild; each refresh replaces it with a new group.
        /// </summary>
        private PlaceableGroup ownGroup;
        /// <summary>
        /// At most one hover preview exists; while it is set, hovering another candidate draws
        /// nothing.
        /// </summary>
        private TrackPathPlaceable hoverTrack;
        private readonly IPlatformConnection platformConnection;
        private readonly ShuntingQueue shuntingQueue;
        private readonly Train.Train train;
        private readonly Semaphore startingSignal;

        public ShuntingQueueEditor(ShuntingQueue queue, Action onQueueEdited, Semaphore startingSignal = null,
            IPlatformConnection platformConnection = null, Train.Train train = null)
        {
            shuntingQueue = queue;
            this.platformConnection = platformConnection;
            onQueueEditedCallback = onQueueEdited;

            this.train = train;
            this.startingSignal = startingSignal;

            commandPlaceableFactory = new ShuntingCommandPlaceableFactory(queue);

            // The panel model is built from the train when one is given, otherwise from the queue
            // and starting signal. Both variants receive ClearCommandsQueue and RemoveLastCommand
            // as their actions.
            shuntingCommandQueueModel = train != null
                ? new ShuntingCommandQueueModel(train, ClearCommandsQueue, RemoveLastCommand,
                    InfoPanelModel.PanelLocation.Right, InfoPanelModel.PanelOwnership.FocusView)
                : new ShuntingCommandQueueModel(queue, startingSignal, ClearCommandsQueue, RemoveLastCommand,
                    InfoPanelModel.PanelLocation.Right, InfoPanelModel.PanelOwnership.FocusView);

            Ctx.Deps.UI.InfoPanelsController.ShowInfoPanel(shuntingCommandQueueModel);
        }

        public bool Empty => shuntingQueue.Empty;

        /// <summary>
        /// The old placeables lose the editor's handlers before the group is cleared, so discarded
        /// placeables cannot trigger edits. The new group is placed only after CreatePlaceables has
        /// filled it.
        /// </summary>
        public void RefreshPlaceables()
        {
            if (ownGroup != null)
            {
                var queuedCommandPlaceables = ownGroup.OfType<IShuntingCommandPlaceable>();
                foreach (var placeable in queuedCommandPlaceables)
                {
                    placeable.SecondaryAction -= OnCommandSecondaryAction;
                    placeable.PrimaryAction -= OnCandidateCommandClicked;
                    placeable.OnPointerEnter -= OnCandidateHighlighted;
                    placeable.OnPointerExit -= OnCandidateHighlightedClear;
                }

                ownGroup.Clear();
            }

            ownGroup = new PlaceableGroup();

            CreatePlaceables();

            ownGroup.PlaceStandalone();
        }

        /// <summary>
        /// Builds in a fixed order: executing command, queued commands, circuit markers, then the
        /// covered path. After that it adds candidates, unless the next signal lacks a circuit or
        /// the simulation reported an error.
        /// </summary>
        private void CreatePlaceables()
        {
            List<Node> shuntingPath = new List<Node>();

            IShuntingCommandPlaceable currentCommandPlaceable = commandPlaceableFactory.CurrentlyExecutedPlaceable(train);
            if (currentCommandPlaceable != null)
            {
                ownGroup.Add(currentCommandPlaceable);
            }

            // QueuedPlaceables is lazy, so the factory flags read inside this loop describe the
            // step that produced this very placeable.
            foreach (var queuedCommandPlaceable in commandPlaceableFactory.QueuedPlaceables(startingSignal, train))
            {
                queuedCommandPlaceable.InLinearQueueView = false;
                queuedCommandPlaceable.SecondaryAction += OnCommandSecondaryAction;

                ownGroup.Add(queuedCommandPlaceable);

                // The placeable that hit the missing path is still shown, but its path is not
                // drawn and no later commands are listed. The break also stops the factory's
                // iterator before its end-of-loop bookkeeping.
                if (commandPlaceableFactory.NoPathToSignalOccured)
                {
                    break;
                }

                if (commandPlaceableFactory.NoShuntingCircuitOccured)
                {
                    // Marks the signal this command executes on, with the same true flag used
                    // below for a signal ahead that has no circuit.
                    ownGroup.Add(new ShuntingCircuitPlaceable(queuedCommandPlaceable.ExecutedOn, true));
                }

                shuntingPath.AddRange(queuedCommandPlaceable.GetVisualizationPath());
            }

            if (commandPlaceableFactory.SignalAhead != null)
            {
                if (commandPlaceableFactory.NoShuntingCircuitAhead)
                {
                    // A null current command counts as expecting continuation, so the marker also
                    // appears when nothing is queued.
                    if (commandPlaceableFactory.CurrentCommand?.ContinuationExpected ?? true)
                    {
                        ownGroup.Add(
                            new ShuntingCircuitPlaceable(commandPlaceableFactory.SignalAhead, true));
                    }
                }
                else if (commandPlaceableFactory.SignalAhead != null)
                {
                    ownGroup.Add(
                        new ShuntingCircuitPlaceable(commandPlaceableFactory.SignalAhead, false));
                }
            }

            // A path of fewer than two nodes draws nothing.
            if (shuntingPath.Count > 1)
            {
                ownGroup.Add(new TrackPathPlaceable(shuntingPath,
                    Ctx.Deps.Colors.ContentHighlightColor, sortOrder: 70, width: 10f, animate: true));
                // Only nodes that are bending connections feed the repeated decoration; if they
                // yield no vertices, the decoration is skipped.
                List<Vector2> vertexes = BendingLine.JoinBendingConnections(shuntingPath.OfType<IBendingConnection>().ToArray())
                    .ToList();
                if (vertexes.Count > 0)
                {
                    ownGroup.Add(new RepeatedPathDecorationPlaceable(vertexes,
                        Ctx.Deps.Colors.ContentHighlightColor, 3, null));
                }
            }


            if (commandPlaceableFactory.NoShuntingCircuitAhead || commandPlaceableFactory.ErrorOccurred)
            {
                return;
            }


            ownGroup.AddYield();

            IEnumerable<IShuntingCommandPlaceable> commandCandidates =
                commandPlaceableFactory.CandidatePlaceables(commandPlaceableFactory.Empty ? platformConnection : null);
            commandCandidates.ForEach(placeable =>
            {
                placeable.PrimaryAction += OnCandidateCommandClicked;
                placeable.OnPointerEnter += OnCandidateHighlighted;
                placeable.OnPointerExit += OnCandidateHighlightedClear;
                ownGroup.Add(placeable);
            });
        }

        /// <summary>
        /// Only candidates get a hover preview; queued and executing placeables are ignored.
        /// </summary>
        private void OnCandidateHighlighted(int ordinalnumber, ShuntingCommandPlaceable placeable)
        {
            if (placeable.Phase != IShuntingCommandPlaceable.EPhase.Candidate || hoverTrack != null)
            {
                return;
            }

            hoverTrack = new TrackPathPlaceable(placeable.GetVisualizationPath(),
                Ctx.Deps.Colors.HighlightedColor, sortOrder: 71);
            Ctx.Deps.PlaceableController.PlaceCoroutine(hoverTrack);
        }

        private void OnCandidateHighlightedClear(ShuntingCommandPlaceable placeable)
        {
            ClearHoverTrack();
        }

        private void ClearHoverTrack()
        {
            if (hoverTrack != null)
            {
                hoverTrack.Destroy();
                hoverTrack = null;
            }
        }

        public void ClearCommandsQueue()
        {
            commandPlaceableFactory.ClearCommandQueue();
            shuntingCommandQueueModel.OnModelChanged();
            RefreshPlaceables();
            onQueueEditedCallback();
        }

        public void RemoveLastCommand()
        {
            commandPlaceableFactory.RemoveLastQueuedCommand();
            shuntingCommandQueueModel.OnModelChanged();
            RefreshPlaceables();
            onQueueEditedCallback();
        }

        /// <summary>
        /// The preview is cleared first because the rebuild replaces the candidate under the
        /// pointer. Otherwise the preview would outlive it and block later previews.
        /// </summary>
        public void OnCandidateCommandClicked(IShuntingCommand command)
        {
            ClearHoverTrack();
            commandPlaceableFactory.Enqueue(command);
            shuntingCommandQueueModel.OnModelChanged();
            RefreshPlaceables();
            onQueueEditedCallback();
        }

        /// <summary>
        /// Truncates the queue at the clicked command, removing it and every command after it.
        /// </summary>
        public void OnCommandSecondaryAction(IShuntingCommand shuntingCommand)
        {
            commandPlaceableFactory.ClearUntil(shuntingCommand);
            shuntingCommandQueueModel.OnModelChanged();
            RefreshPlaceables();
            onQueueEditedCallback();
        }

        public void Destroy()
        {
            ownGroup?.Clear();
            ClearHoverTrack();
            Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(shuntingCommandQueueModel);
        }
    }
}
