/*
 * Tracks pending click-to-pick requests for semaphores, stations and connections, plus the
 * currently selected train. Each request is held as a callback that takes the picked item and a
 * bool. Starting a request highlights eligible targets, cancels any earlier request of the same
 * kind by calling it with null, and raises SelectionStarted. Clicks arrive through the
 * CheckAndExecuteSelection overloads, which clear the pending callback, run it with the clicked
 * item and raise SelectionFinished. A click that matches no pending request returns false and
 * leaves state unchanged.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game
{
    public class SelectionController : Controller.AbstractController, ISelectionController
    {
        public bool SelectionActive => selectingSemaphore != null || selectingStation != null || selectingConnection != null;
        public bool IsSelectingStation => selectingStation != null;
        public Train.Train? SelectedTrain { get; private set; }

        private Action<Node, bool>? selectingSemaphore;
        private Action<Station, bool>? selectingStation;
        private Action<Connection, bool>? selectingConnection;
        /// <summary>
        /// Read only by CheckSelectionConnection; when true, a clicked connection must be a
        /// possible destination according to RoutingController.
        /// </summary>
        private bool selectionConnectionDestinationsOnly;

        public void StopSelecting()
        {
            // Each setter called with null invokes the replaced callback with (null, false), so
            // every pending requester is told of the cancellation before the finished event fires
            // with a null target.
            SetSelectingConnection(null);
            SetSelectingSemaphore(null);
            SetSelectingStation(null);
            Ctx.Deps.EventManager.TriggerSelectionFinished(null);
        }

        public bool StationClicked(Station station)
        {
            // Goes through the controller registered in Deps rather than calling this instance
            // directly.
            return Deps.SelectionController.CheckAndExecuteSelection(station);
        }

        public void SetSelectingSemaphore(Action<Node, bool>? action, bool highlight = true)
        {
            if (action == null)
                ClearHighlightSemaphores();
            else if (highlight)
                HighlightSemaphores(global::Game.Railroad.Semaphore.SemaphoreType.Auto);

            // The new action is stored first and the old one is notified afterwards, so the
            // replaced request receives (null, false) as its cancellation.
            Action<Node, bool>? previousOne = selectingSemaphore;
            selectingSemaphore = action;
            previousOne?.Invoke(null, false);
            if (action != null)
                Ctx.Deps.EventManager.TriggerSelectionStarted();
        }

        public void SetSelectingStation(Action<Station, bool>? action, bool highlight = true)
        {
            if (action == null)
                ClearHighlightStationSigns();
            else if (highlight)
                HighlightStationSigns(Ctx.Deps.CurrentMode == Context.GameMode.Editor);

            Action<Station, bool>? previousOne = selectingStation;
            selectingStation = action;
            previousOne?.Invoke(null, false);
            if (action != null)
                Ctx.Deps.EventManager.TriggerSelectionStarted();
        }

        public void SetSelectingConnection(Action<Connection, bool>? action, bool destinationsOnly = true)
        {
            // Unlike the other two setters, no highlighting is done here; destinationsOnly is
            // stored even when action is null.
            Action<Connection, bool>? previousOne = selectingConnection;
            selectingConnection = action;
            selectionConnectionDestinationsOnly = destinationsOnly;
            previousOne?.Invoke(null, false);
            if (action != null)
                Ctx.Deps.EventManager.TriggerSelectionStarted();
        }

        public void ClearSelection()
        {
            // Only the connection request is cancelled through its setter and so is called with
            // null; station and semaphore callbacks are dropped without being called, and no
            // SelectionFinished is raised.
            if (selectingConnection != null) SetSelectingConnection(null);
            ClearSelectingStation();
            ClearSelectionSemaphore();
        }

        private bool CheckSelectionSemaphore(Semaphore semaphore)
        {
            Action<Node, bool>? runSelected = selectingSemaphore;
            if (runSelected != null)
            {
                // Cleared before the call, so the callback runs with no semaphore request pending
                // and never also receives the (null, false) cancellation.
                ClearSelectionSemaphore();
                runSelected(semaphore, false);
                return true;
            }
            return false;
        }

        private bool CheckSelectionConnection(Connection connection)
        {
            Action<Connection, bool>? runSelected = selectingConnection;
            // With destinationsOnly set, a connection that RoutingController rejects returns
            // false, and the request stays pending for another click.
            if (runSelected != null && (!selectionConnectionDestinationsOnly || Deps.RoutingController.IsPossibleDestination(connection)))
            {
                selectingConnection = null;
                runSelected(connection, false);
                return true;
            }
            return false;
        }

        public bool CheckAndExecuteSelection(Node boardNode)
        {
            bool selected = false;
            // Semaphore is tested first; any node that is neither a Semaphore nor a Connection is
            // never selected.
            if (boardNode is Semaphore semaphore)
            {
                selected = CheckSelectionSemaphore(semaphore);
            }
            else if (boardNode is Connection connection)
            {
                selected = CheckSelectionConnection(connection);
            }

            if (selected) Ctx.Deps.EventManager.TriggerSelectionFinished(boardNode);
            return selected;
        }

        public bool CheckAndExecuteSelection(Station station)
        {
            Action<Station, bool>? runSelected = selectingStation;
            
            // don't allow selecting stations without tracks in game
            if (Ctx.Deps.CurrentMode != Context.GameMode.Editor && station.Tracks.Count == 0)
                return false;

            // A station rejected above returns before reaching this point, so its request and
            // highlights stay in place for a later click.
            if (runSelected != null)
            {
                ClearSelectingStation();
                runSelected(station, false);
                Ctx.Deps.EventManager.TriggerSelectionFinished(station);
                return true;
            }
            return false;
        }

        private void ClearSelectingStation()
        {
            selectingStation = null;
            ClearHighlightStationSigns();
        }

        private void ClearSelectionSemaphore()
        {
            selectingSemaphore = null;
            ClearHighlightSemaphores();
        }

        private void HighlightSemaphores(global::Game.Railroad.Semaphore.SemaphoreType type)
        {
            // Only semaphores of the given type that have a board node are marked; the only caller
            // passes Auto.
            foreach (Semaphore semaphore in Deps.NodeRepository.GetSemaphores())
            {
                if (semaphore.Type == type && semaphore.BoardNode != null)
                    semaphore.BoardNode.PossibleToRouteTo();
            }
        }

        private void ClearHighlightSemaphores()
        {
            // Deselects every semaphore board node, not just the highlighted ones.
            foreach (Semaphore semaphore in Deps.NodeRepository.GetSemaphores())
            {
                if (semaphore.BoardNode != null)
                    semaphore.BoardNode.Deselect();
            }
        }

        private void HighlightStationSigns(bool includeStationsWithoutPlatforms)
        {
            foreach (Station station in Deps.StationRepository.GetStations())
            {
                // Stations with no tracks are highlighted only when the flag is set, which
                // SetSelectingStation does in Editor mode, matching the click check in
                // CheckAndExecuteSelection.
                if (station.StationSign != null && (includeStationsWithoutPlatforms || station.Tracks.Count != 0))
                    station.StationSign.Highlight();
            }
        }

        private void ClearHighlightStationSigns()
        {
            foreach (Station station in Deps.StationRepository.GetStations())
            {
                if (station.StationSign != null)
                    station.StationSign.ClearHighlight();
            }
        }

        public bool SelectTrain(global::Game.Train.Train trainToSelect)
        {
            // Returns false only when this train is already stored and flagged, e.g. selecting
            // train A twice while A.IsSelected is true. The previous train's flag is cleared, but
            // the new train's IsSelected is not set here.
            if (SelectedTrain == trainToSelect && trainToSelect.IsSelected) return false;
            if (SelectedTrain != null) SelectedTrain.IsSelected = false;
            SelectedTrain = trainToSelect;

            return true;
        }

        public bool DeselectTrain()
        {
            // Drops the reference without touching the train's IsSelected flag, and always returns
            // true.
            SelectedTrain = null;
            return true;
        }
        
        public void DeselectAllTrains()
        {
            // Clears the flag on the stored train but keeps it in SelectedTrain.
            if (SelectedTrain == null) return;
            SelectedTrain.IsSelected = false;
        }
    }
}
