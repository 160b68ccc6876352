/*
 * Shows a train's shunting command queue. The placeable uses a factory to build command placeables
 * for the currently executed command and for the queued ones. It rebuilds them, and calls Refresh,
 * whenever the event manager reports a command executed for its own train. Construction subscribes
 * to that event, and Destroy unsubscribes and destroys every command placeable it holds. The view
 * places the executed command, a spacer and up to three queued commands into a holder
 * asynchronously, and shows a "+N" label for the rest.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using Game.FocusViews;
using System.Threading;


namespace Game.Shunting
{
    public class TrainShuntingCommandQueuePlaceable : AddressablePlaceable
    {
        private readonly Train.Train train;
        /// <summary>
        /// Null when the factory reports no command being executed for the train.
        /// </summary>
        public IShuntingCommandPlaceable CurrentlyExecutedPlaceable;
        private readonly ShuntingCommandPlaceableFactory shuntingCommandPlaceableFactory;

        public readonly bool ShowBackground;

        /// <summary>
        /// Copied into the view's anchored y position on every frame.
        /// </summary>
        public float AnchoredVerticalPosition = 50;

        public TrainShuntingCommandQueuePlaceable(Train.Train train, bool showBackground = false) : base("Assets/Prefabs/Shunting/Train Shunting Queue View.prefab")
        {
            this.train = train;
            this.shuntingCommandPlaceableFactory = new ShuntingCommandPlaceableFactory(train.ShuntingQueue);
            // The CommandPlaceables initializer runs before this constructor body, so the list
            // already exists when it is filled here.
            CreateCommandPlaceableList();
            Context.Ctx.Deps.EventManager.ShuntingCommandExecuted += OnShuntingCommandExecuted;
            ShowBackground = showBackground;
        }

        private void CreateCommandPlaceableList()
        {
            // Earlier placeables are destroyed before rebuilding so repeated executions do not
            // pile up; only queued ones are passed to the factory's Clean.
            DestroyCommandPlaceables();
            var currentlyExecutedCommandPlaceable = shuntingCommandPlaceableFactory.CurrentlyExecutedPlaceable(train);
            if (currentlyExecutedCommandPlaceable != null)
            {
                currentlyExecutedCommandPlaceable.InLinearQueueView = true;
                CurrentlyExecutedPlaceable = currentlyExecutedCommandPlaceable;
            }
            foreach (var queuedCommandPlaceables in shuntingCommandPlaceableFactory.QueuedPlaceables(train.ActingSignalAhead, train))
            {
                // InLinearQueueView makes each command's view find its enclosing ScrollRect
                // instead of reordering itself among siblings.
                queuedCommandPlaceables.InLinearQueueView = true;
                CommandPlaceables.Add(queuedCommandPlaceables);
            }
        }

        private void DestroyCommandPlaceables()
        {
            foreach (var placeable in CommandPlaceables)
            {
                shuntingCommandPlaceableFactory.Clean(placeable);
                placeable.Destroy();
            }
            CommandPlaceables.Clear();
            CurrentlyExecutedPlaceable?.Destroy();
            CurrentlyExecutedPlaceable = null;
        }

        public override void Destroy()
        {
            Context.Ctx.Deps.EventManager.ShuntingCommandExecuted -= OnShuntingCommandExecuted;
            DestroyCommandPlaceables();
            base.Destroy();
        }

        public readonly System.Collections.Generic.List<IShuntingCommandPlaceable> CommandPlaceables = new System.Collections.Generic.List<IShuntingCommandPlaceable>();
        
        private void OnShuntingCommandExecuted(Train.Train train)
        {
            // Ignore events from other trains
            if (this.train != train)
                return;
            // Rebuilds the whole list rather than patching it, so ordinals and the executed entry
            // come fresh from the factory.
            CreateCommandPlaceableList();
            Refresh();
        }
    }

    public class TrainShuntingCommandQueueView : BoardPlaceable
    {
        [SerializeField] private GameObject background;
        
        [SerializeField] private GameObject commandQueueHolder;

        [SerializeField] private GameObject currentlyExecutedCommandSpacer;

        #region MoreCommandsIndicatorSegment
        [SerializeField] private GameObject moreCommandsIndicator;
        
        [SerializeField] private TMPro.TextMeshProUGUI moreCommandsText;
        
        private bool commandReplicationInProgress = false;
        
        private TrainShuntingCommandQueuePlaceable trainShuntingCommandQueuePlaceable;
        #endregion

        /// <summary>
        /// Replaced on every replication; Destroy cancels the current one, and a pending
        /// replication stops at its next check after an await.
        /// </summary>
        private CancellationTokenSource replicationCancellation;

        /// <summary>
        /// Also the threshold for the "+N" label: with 5 queued commands, 3 are placed and the
        /// label reads "+2".
        /// </summary>
        private const int maxShownCommands = 3;
        
        private RectTransform rectTransform => (RectTransform) transform;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            trainShuntingCommandQueuePlaceable = (TrainShuntingCommandQueuePlaceable)placeable;
            background.SetActiveWithCheck(trainShuntingCommandQueuePlaceable.ShowBackground);
            ReplicateCommands();
        }

        private void Update()
        {
            // Needs SetPlaceable to have run first, since the placeable field starts null.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, trainShuntingCommandQueuePlaceable.AnchoredVerticalPosition);
        }

        public override void Refresh()
        {
            base.Refresh();
            ReplicateCommands();
        }

        public override void Destroy()
        {
            replicationCancellation?.Cancel();
            base.Destroy();
        }

        /// <summary>
        /// Asynchronous replication of the command placeables
        /// </summary> 
        private async void ReplicateCommands()
        {
            // A Refresh that arrives while a replication is still awaiting is dropped, not queued,
            // so that change appears only at a later Refresh.
            if (commandReplicationInProgress)
                return;

            commandReplicationInProgress = true;
            if (commandQueueHolder.transform.childCount > 0)
            {
                // Old child views are removed before placing anew, since each replication places
                // every shown command again.
                Utils.ObjectUtils.DestroyChildren(commandQueueHolder.transform);
            }
            replicationCancellation = new CancellationTokenSource();
            if (trainShuntingCommandQueuePlaceable.CurrentlyExecutedPlaceable != null)
            {
                // Place it first
                await Context.Ctx.Deps.PlaceableController.PlaceTask(trainShuntingCommandQueuePlaceable.CurrentlyExecutedPlaceable,
                    Vector3.zero, commandQueueHolder);
                if (replicationCancellation.Token.IsCancellationRequested)
                {
                    commandReplicationInProgress = false;
                    return;
                }

                if (trainShuntingCommandQueuePlaceable.CommandPlaceables.Count > 0)
                {
                    // The spacer separates the executed command from the queued ones and is added
                    // only when queued ones follow.
                    Instantiate(currentlyExecutedCommandSpacer, commandQueueHolder.transform);                    
                }
            }
            // Place all enqueued in a single object "command holder"
            for (int i = 0; i < trainShuntingCommandQueuePlaceable.CommandPlaceables.Count; i++)
            {
                if (replicationCancellation.Token.IsCancellationRequested)
                {
                    commandReplicationInProgress = false;
                    return;
                }
                await Context.Ctx.Deps.PlaceableController.PlaceTask(
                    trainShuntingCommandQueuePlaceable.CommandPlaceables[i], Vector3.zero, commandQueueHolder);
                // Breaks after index maxShownCommands - 1 has been placed, so at most three queued
                // commands are placed.
                if (i >= maxShownCommands - 1) // Only 3 elements are replicated
                    break;
            }
            commandReplicationInProgress = false;
            // Views without an indicator stop here. A cancelled replication returns earlier and
            // leaves the indicator as it was.
            if (moreCommandsIndicator == null)
                return;
            
            // Handle showing of more commands
            if (trainShuntingCommandQueuePlaceable.CommandPlaceables.Count > maxShownCommands)
            {
                moreCommandsIndicator.SetActiveWithCheck(true);
                moreCommandsText.text = $"+{trainShuntingCommandQueuePlaceable.CommandPlaceables.Count - maxShownCommands}";
            }
            else
            {
                moreCommandsIndicator.SetActiveWithCheck(false);
            }
        }
    }
}
