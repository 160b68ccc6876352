/*
 * Tutorial task that can wait for a train to depart and then waits for it to arrive at a given
 * platform connection. Its description uses the caller's localization key, and it saves no state
 * of its own.
 */
using System.Linq;
using Game.Context;
using Game.Schedule;
using Game.Tasks.SubTasks;
using Game.Train;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Game.Railroad;
using Utils;

namespace Game.Tasks {
    public class WaitForTrainTransferTask : Task {
        
        public static WaitForTrainTransferTask Create(global::Game.Train.Train train, IPlatformConnection to, string lsKey, bool waitForDepartureTimeAlso = true) {
            var task = new WaitForTrainTransferTask(lsKey);
            if(waitForDepartureTimeAlso)
            {
                // Added only when requested; it watches the train's last scheduled visit, so
                // ScheduledVisits must not be empty, or Last throws.
                task.AddSubTask(new WaitForDepartureSubTask(train, train.ScheduledVisits.Last(), null));
            }
            task.AddSubTask(new WaitForArrivalSubTask(train, to, null, true, false, false));
            // Sets SlowTime to false on every subtask added above, including the departure one
            // when present.
            task.SubTasks.ForEach(s => s.SlowTime = false);
            return task;
        }

        private WaitForTrainTransferTask(string lsKey, string uuid = null) : base(uuid) {
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, lsKey));
        }

        /// <summary>
        /// Returning null means this task saves no state of its own.
        /// </summary>
        public override SavedTaskState GetSavedState() {
            return null;
        }
    }
}
