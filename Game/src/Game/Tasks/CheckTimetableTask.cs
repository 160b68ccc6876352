/*
 * Tutorial task that has the player check the timetable and then wait at a station for one
 * specific upcoming train. It finishes once that train is either waiting to be spawned or already
 * on the board. The train is held on the task and saved through a train reference, so a reloaded
 * task resolves it back and watches it again.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class CheckTimetableTask : Task {
        [Serializable]
        public class CheckTimetableTaskState : SavedTaskState {
            private Train.Train.SavedTrainReference train;

            private CheckTimetableTaskState() { }

            public CheckTimetableTaskState(CheckTimetableTask item) : base(item) {
                // Stores a saved reference instead of the train object; Load turns it back into a
                // train.
                train = new Train.Train.SavedTrainReference(item.upcomingTrain);
            }

            public override Task Load() {
                // With no saved reference, the task is rebuilt with a null train instead of
                // failing at this point.
                CheckTimetableTask item = new CheckTimetableTask(train?.Load(), uuid);

                LoadBase(item);

                return item;
            }
        }

        private readonly Train.Train upcomingTrain;

        public static CheckTimetableTask Create(Station station, Train.Train upcomingTrain) {
            CheckTimetableTask task = new CheckTimetableTask(upcomingTrain);

            task.AddSubTask(new CheckTimetableSubtask());
            task.AddSubTask(new WaitForUpcomingTrainSubtask(station, upcomingTrain));

            // The timetable subtask's icon goes above and the waiting subtask's icon goes below.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            task.SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below);

            return task;
        }

        private CheckTimetableTask(Train.Train upcomingTrain, string uuid = null) : base(uuid) {
            this.upcomingTrain = upcomingTrain;

            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    $"task_check_timetable_text");
            SetDescription(sentence);
        }

        public override void OnFixedUpdate() {
            base.OnFixedUpdate();

            // Polled on every fixed step; either state counts as the train having arrived for this
            // tutorial step.
            if (upcomingTrain.IsWaitingToBeSpawned || upcomingTrain.OnBoard) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState() { return new CheckTimetableTaskState(this); }
    }
}
