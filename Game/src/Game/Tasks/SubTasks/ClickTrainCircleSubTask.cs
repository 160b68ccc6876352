/*
 * Tracks a tutorial step in which the player clicks the waiting-train circle, either for one
 * specific train or for trains arriving at a given station. One of two constructors sets either
 * forTrain or fromStation, and EvaluateState branches on whether a train reference is set, reading
 * live board and placeable state on every evaluation. GameBoardAreaToTag finds the waiting-train
 * icon to highlight the first time it is read. The nested saved state stores references to the
 * station and train plus the app version, rebuilds the subtask through the matching constructor on
 * load, and replaces narration settings for saves that carry no version.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.GameIcons.WaitingTrain;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class ClickTrainCircleSubTask : AbstractNarrationSubTask
    {
        private readonly Station fromStation;
        private readonly Train.Train forTrain;

        /// <summary>
        /// Cached result of the placeable lookup, filled on a read of GameBoardAreaToTag and kept
        /// afterwards.
        /// </summary>
        private WaitingTrainIconPlaceable waitingTrainIconPlaceable;

        protected override string LsKey => "subtask_select_train_circle_woc";

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag
        {
            get
            {
                // The `is null` test is a plain reference check, so the lookup runs only until a
                // placeable is found; later reads reuse that one.
                if (this.waitingTrainIconPlaceable is null)
                {
                    this.waitingTrainIconPlaceable = Ctx.Deps.PlaceableController
                        .GetPlaceablesOfType<WaitingTrainIconPlaceable>()
                        .FirstOrDefault();
                }

                // Null is returned while no icon placeable exists or its GameObject is missing or
                // destroyed, since Unity's == overload treats a destroyed object as null.
                if (this.waitingTrainIconPlaceable?.GameObject == null)
                {
                    return null;
                }

                return this.waitingTrainIconPlaceable.GameObject.GetComponent<WaitingTrainIcon>();
            }
        }

        public override GameObject UiElementToTag => null;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public ClickTrainCircleSubTask(
            Station fromStation,
            string narrationKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true)
            : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.fromStation = fromStation;
            this.SetDescription();
        }

        public ClickTrainCircleSubTask(
            Train.Train forTrain,
            string narrationKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true)
            : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd)
        {
            this.forTrain = forTrain;
            this.SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // The train path takes precedence; fromStation is unset when the train constructor was
            // used.
            if (this.forTrain != null)
            {
                if (this.forTrain.OnBoard)
                {
                    return SubTaskStatus.Done;
                }

                bool confirmationNeeded = Ctx.Deps.PlaceableController
                    .GetPlaceablesOfType<GameIcons.TrainReuseConfirmationIcon.TrainReuseConfirmationPlaceable>()
                    .Any((placeable) => placeable.Train == this.forTrain);
                return confirmationNeeded ? SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
            }
            else
            {
                // Any occupied track at the station completes the step.
                var trackWithTrain = this.fromStation.Tracks.Values
                    .FirstOrDefault((track) => track.AllocationState == Node.State.Occupied);
                if (trackWithTrain != null)
                {
                    return SubTaskStatus.Done;
                }

                bool anyTrainReadyToDepart = this.fromStation.Tracks.Values
                    .Where((track) => track.Active)
                    .All((track) =>
                    {
                        var visualState = track.BoardNode.State;
                        return visualState == VisualState.PossibleRouteDestination ||
                            visualState == VisualState.HighlightedForRouteDestination;
                    });
                return anyTrainReadyToDepart ? SubTaskStatus.ToDo : SubTaskStatus.Fulfilled;
            }
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ClickTrainCircleSubTaskState(this);
        }

        [Serializable]
        public class ClickTrainCircleSubTaskState : SavedAbstractNarrationSubTaskState
        {
            /// <summary>
            /// Set from Application.version when saving; null marks a save written without this
            /// field and triggers HandleOldSubtaskCompatibility on load.
            /// </summary>
            [JetBrains.Annotations.CanBeNull]
            private string gameVersion;
            
            private readonly SavedStationReference fromStation;
            private readonly Train.Train.SavedTrainReference forTrain;

            /// <summary>
            /// Overwrites the narration key and flags with fixed values for such saves; saves that
            /// carry a version keep their own.
            /// </summary>
            private void HandleOldSubtaskCompatibility()
            {
                if (this.gameVersion != null)
                {
                    return;
                }
                
                this.narrationKey = "accept_train_woc";
                this.hasNarrationStart = true;
                this.hasNarrationRepeat = false;
                this.hasNarrationEnd = false;
            }

            private ClickTrainCircleSubTaskState()
            {
                
            }
            
            public ClickTrainCircleSubTaskState(ClickTrainCircleSubTask item)
                : base(item)
            {
                this.gameVersion = Application.version;
                
                this.fromStation = new SavedStationReference(item.fromStation);
                if (item.forTrain != null)
                {
                    this.forTrain = new Train.Train.SavedTrainReference(item.forTrain);
                }
            }

            public override SubTask Load()
            {
                // Runs before LoadBase so the replaced narration fields are already set when
                // LoadBase is called.
                this.HandleOldSubtaskCompatibility();
                
                ClickTrainCircleSubTask item;
                if (this.forTrain != null)
                {
                    // The train constructor is chosen whenever a train reference was saved,
                    // matching the constructor that created the saved subtask.
                    item = new ClickTrainCircleSubTask(this.forTrain.Load());
                }
                else
                {
                    item = new ClickTrainCircleSubTask(this.fromStation.Load());
                }
                LoadBase(item);
                return item;
            }
        }
    }
}
