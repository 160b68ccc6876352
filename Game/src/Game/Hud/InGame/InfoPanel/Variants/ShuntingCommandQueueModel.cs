/*
 * Builds the list of shunting command placeables for one queue and records the first logical issue
 * in it. The queue is either a train's own, starting from its acting signal ahead, or a given
 * queue with a given starting semaphore and no train. On construction and on each OnModelChanged,
 * the old placeables are destroyed and the factory supplies the currently executed one and the
 * queued ones; OnModelChanged also sets Dirty so the view redraws. Removing or clearing commands
 * is delegated to callbacks from the creator. Cleanup destroys the placeables before the base
 * cleanup.
 */
using System;
using System.Collections.Generic;
using Game.FocusViews;
using Game.Railroad;
using Game.Shunting;
using Game.Train;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ShuntingCommandQueueModel : InfoPanelModel
    {
        /// <summary>
        /// Kept apart from CommandPlaceables; it is null when the factory has none and is destroyed
        /// and replaced on each rebuild.
        /// </summary>
        public IShuntingCommandPlaceable CurrentlyExecutedPlaceable;
        private readonly Action clearCommandsCallback;
        private readonly Action removeLastCommandCallback;
        private readonly ShuntingCommandPlaceableFactory placeableFactory;
        /// <summary>
        /// Null when the queue-and-semaphore constructor is used; it is passed to the factory as
        /// is.
        /// </summary>
        private readonly Train.Train train;
        private readonly Semaphore startingPoint;

        public override Type ViewType => typeof(ShuntingCommandQueueView);
        public readonly List<IShuntingCommandPlaceable> CommandPlaceables = new List<IShuntingCommandPlaceable>();
        /// <summary>
        /// Set by OnModelChanged and cleared by the view when it redraws.
        /// </summary>
        public bool Dirty { get; set; }

        /// <summary>
        /// At most one of NoShuntingCircuitOccured and NoPathToSignal is set per rebuild, and
        /// NoShuntingCircuitAhead only when neither is.
        /// </summary>
        public bool NoShuntingCircuitOccured { get; private set; }
        public bool NoShuntingCircuitAhead { get; private set; }
        public bool NoPathToSignal { get; private set; }

        public override bool HasHint => false;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => null;
        public override PanelLocation PreferredInstantiateLocation => PanelLocation.Right;

        /// <summary>
        /// Shared by both public constructors; it leaves the train and the factory for them to set.
        /// </summary>
        private ShuntingCommandQueueModel(Semaphore startingPoint, Action clearCommandsCallback, Action removeLastCommandCallback,
            PanelLocation panelLocation,
            PanelOwnership panelOwnership) : base(panelLocation, panelOwnership)
        {
            this.startingPoint = startingPoint;
            this.clearCommandsCallback = clearCommandsCallback;
            this.removeLastCommandCallback = removeLastCommandCallback;
        }

        public ShuntingCommandQueueModel(Train.Train train, Action clearCommandsCallback, Action removeLastCommandCallback, PanelLocation panelLocation,
            PanelOwnership panelOwnership) : this(
            train.ActingSignalAhead, // Route starting signal
            clearCommandsCallback, removeLastCommandCallback, panelLocation, panelOwnership)
        {
            this.train = train;
            // The factory must exist before CreateCommandPlaceableList, which reads from it.
            placeableFactory = new ShuntingCommandPlaceableFactory(train.ShuntingQueue);
            CreateCommandPlaceableList();
        }

        public ShuntingCommandQueueModel(ShuntingQueue queue, Semaphore startingPoint, Action clearCommandsCallback, Action removeLastCommandCallback,
            PanelLocation panelLocation, PanelOwnership panelOwnership) : this(startingPoint, clearCommandsCallback, removeLastCommandCallback, panelLocation,
            panelOwnership)
        {
            placeableFactory = new ShuntingCommandPlaceableFactory(queue);
            CreateCommandPlaceableList();
        }

        private void CreateCommandPlaceableList()
        {
            // On the first call the list is empty and the current placeable is null, so nothing is
            // destroyed.
            DestroyPlaceables();
            CurrentlyExecutedPlaceable = placeableFactory.CurrentlyExecutedPlaceable(train);
            if (CurrentlyExecutedPlaceable != null)
            {
                // Every placeable this model shows, current or queued, is marked
                // InLinearQueueView.
                CurrentlyExecutedPlaceable.InLinearQueueView = true;
            }
            // This becomes true once an issue has been found; only the first
            // issue in queue order is recorded.
            bool logicalIssueFound = false;
            // All three flags are reset on each rebuild so an issue from an earlier queue state
            // does not persist.
            NoShuntingCircuitOccured = false;
            NoPathToSignal = false;
            NoShuntingCircuitAhead = false;
            // The factory's issue flags are checked after each placeable is added, and the first
            // one seen wins; when both are set at the same step, the shunting-circuit issue is
            // recorded.
            foreach (var placeable in placeableFactory.QueuedPlaceables(startingPoint, train))
            {
                placeable.InLinearQueueView = true;
                CommandPlaceables.Add(placeable);
                if (!logicalIssueFound && placeableFactory.NoShuntingCircuitOccured)
                {
                    NoShuntingCircuitOccured = true;
                    logicalIssueFound = true;
                }
                if (!logicalIssueFound && placeableFactory.NoPathToSignalOccured)
                {
                    logicalIssueFound = true;
                    NoPathToSignal = true;
                }
            }
            // The factory's NoShuntingCircuitAhead is read once, after the loop, and only when no
            // issue was recorded.
            if (!logicalIssueFound)
            {
                NoShuntingCircuitAhead = placeableFactory.NoShuntingCircuitAhead;
            }
        }

        private void DestroyPlaceables()
        {
            foreach (var placeable in CommandPlaceables)
            {
                // Each queued placeable is cleaned by the factory before it is destroyed; the
                // current placeable below is destroyed without that step.
                placeableFactory.Clean(placeable);
                placeable.Destroy();
            }

            CurrentlyExecutedPlaceable?.Destroy();
            CurrentlyExecutedPlaceable = null;
            CommandPlaceables.Clear();
        }

        public override void Cleanup()
        {
            DestroyPlaceables();
            base.Cleanup();
        }

        public void RemoveLastCommand()
        {
            // The callbacks are invoked without a null check, so the creator must supply both.
            removeLastCommandCallback.Invoke();
        }

        public void ClearCommandQueue()
        {
            clearCommandsCallback.Invoke();
        }

        /// <summary>
        /// Rebuilds first and then sets Dirty, so the view's next update redraws the fresh list.
        /// </summary>
        public void OnModelChanged()
        {
            CreateCommandPlaceableList();
            Dirty = true;
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            return null;
        }
    }
}
