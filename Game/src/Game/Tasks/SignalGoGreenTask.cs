/*
 * A tutorial task asking the player to set one signal to go. Create adds a single subtask that
 * waits for the semaphore to reach the Allocated state, using the signal_go narration, with its
 * icon below. On activation each semaphore from the node repository is passed to the manual
 * routing controller's DeallocateSemaphore before the player acts. The semaphore is saved as a
 * name-based node reference and cast back on load.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class SignalGoGreenTask : Task
    {
        private readonly Semaphore semaphore;

        public static SignalGoGreenTask Create(Semaphore semaphore)
        {
            SignalGoGreenTask task = new SignalGoGreenTask(semaphore);
            task.AddSubTask(new SignalChangeStateSubTask(semaphore,Node.State.Allocated, "signal_go", true, true, true));
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Below);

            return task;
        }

        private SignalGoGreenTask(Semaphore semaphore, string uuid=null) : base(uuid)
        {
            this.semaphore = semaphore;
            SetDescription(new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_signal_go_text"));
        }

        public override SavedTaskState GetSavedState()
        {
            // The state class is named SignalsIntroductionTaskState but stores and rebuilds this
            // task.
            return new SignalsIntroductionTaskState(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // Runs over every semaphore, not only the one this task targets.
            foreach (Semaphore s in Ctx.Deps.NodeRepository.GetSemaphores())
            {
                Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(s);
            }
        }

        [Serializable]
        public class SignalsIntroductionTaskState : SavedTaskState
        {
            private SavedNodeReference semaphore;

            private SignalsIntroductionTaskState()
            {
            }

            public SignalsIntroductionTaskState(SignalGoGreenTask item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
            }

            public override Task Load()
            {
                var task = new SignalGoGreenTask((Semaphore) semaphore.GetNode(),uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
