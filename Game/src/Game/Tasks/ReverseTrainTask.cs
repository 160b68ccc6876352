/*
 * A tutorial task whose goal is met when a train neither heads towards nor backs from a target
 * point. The constructor subscribes CheckAlreadyDone to the TrainPassedPoint event, so each passed
 * point re-evaluates the goal while the task is active. OnActivate runs the same check first and
 * plays the start narration only if the goal is not yet met. Create picks a narrated or a silent
 * reverse subtask through withNarrations. The saved state stores references to the train and the
 * point plus the narration flag.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;

namespace Game.Tasks
{
    public class ReverseTrainTask : Task
    {
        private readonly Train.Train train;
        private readonly Point headTo;
        /// <summary>
        /// Selects the narrated subtask in Create and gates the start narration in OnActivate.
        /// </summary>
        private readonly bool withNarrations;

        public static ReverseTrainTask Create(Train.Train train, Point headTo, bool withNarrations=true)
        {
            ReverseTrainTask task = new ReverseTrainTask(train, headTo, withNarrations);
            Utils.CachedLocalizedString description = new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_reverse_train_text");
            task.SetDescription(description,train);
            task.AddSubTask(withNarrations? new ReverseTrainSubTask(train, headTo,"reverse", true, true) : new ReverseTrainSubTask(train, headTo,"", false, false));
            task.SubTaskIconPosition(0,SubTask.TaskIconPlacement.Below);
            return task;
        }

        private ReverseTrainTask(Train.Train train, Point headTo, bool withNarrations=true, string uuid=null) : base(uuid)
        {
            this.train = train;
            this.headTo = headTo;
            this.withNarrations = withNarrations;
            
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint,
                CheckAlreadyDone);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Checking before narrating keeps the start line from playing when the train already
            // meets the goal at activation.
            if (CheckAlreadyDone())
            {
                return;
            }

            if (withNarrations)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("reverse_start").Immediately());
            }
        }

        /// <summary>
        /// Event adapter that ignores the event arguments and forwards to the parameterless check.
        /// </summary>
        private void CheckAlreadyDone(object[] arg0)
        {
            CheckAlreadyDone();
        }

        /// <summary>
        /// Returns true, after fulfilling the goal, only when the task is active and the train
        /// neither heads towards nor backs from headTo; every other case returns false without side
        /// effects.
        /// </summary>
        private bool CheckAlreadyDone()
        {
            if (!Active)
            {
                return false;
            }
            
            if (train.HeadsTowards == headTo)
            {
                return false;
            }
            
            if (train.BacksFrom == headTo)
            {
                return false;
            }

            OnPrincipalGoalFulfilled();
            return true;
        }

        public override SavedTaskState GetSavedState()
        {
            return new ReverseTrainTaskState(this);
        }
        
        [Serializable]
        public class ReverseTrainTaskState : SavedTaskState
        {
            private readonly Train.Train.SavedTrainReference train;
            private readonly SavedNodeReference headTo;
            /// <summary>
            /// Nullable so that a state with no stored value can be told apart; Load treats null as
            /// true.
            /// </summary>
            private bool? withNarrations;

            private ReverseTrainTaskState()
            {
            }

            public ReverseTrainTaskState(ReverseTrainTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
                headTo = new SavedNodeNameReference(item.headTo);
                withNarrations = item.withNarrations;
            }

            public override Task Load()
            {
                withNarrations ??= true;
                // headTo is stored as a name-based node reference and cast back to Point here.
                var task = new ReverseTrainTask(train.Load(),(Point) headTo.GetNode(), withNarrations.Value, uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
