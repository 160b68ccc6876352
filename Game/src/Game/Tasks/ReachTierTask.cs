/*
 * A tutorial task that completes once the green research tier reaches a target number. Create
 * builds it with a subtask for accepting 10 contracts and a subtask for reaching the tier, and
 * places the first subtask's icon above. Each fixed update compares the current green tier with
 * the stored target. The saved state keeps only the target number and the task uuid, and Load
 * rebuilds the task through the private constructor.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;

namespace Game.Tasks
{
    public class ReachTierTask : Task
    {
        /// <summary>
        /// Nullable target tier; when it is null the fixed-update check never fulfills the goal.
        /// </summary>
        private readonly int? tierNumber;
        
        public override bool SkipAble => false;

        public static ReachTierTask Create(ResearchController.ResearchType categoryType, int tierNumber)
        {
            ReachTierTask task = new ReachTierTask(tierNumber);
            task.AddSubTask(new AcceptContractsSubTask(10));
            task.AddSubTask(new ReachTierSubTask(categoryType,tierNumber));
            
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }
        
        private ReachTierTask(int? tierNumber, string uuid=null) : base(uuid)
        {
            this.tierNumber = tierNumber;
            Utils.CachedLocalizedString description =  new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_reach_tier2_green");
            SetDescription(description);
        }

        public override void OnFixedUpdate()
        {
            base.OnFixedUpdate();
            // Uses >= so a tier already past the target still fulfills the goal, e.g. current tier
            // 3 against target 2.
            if (tierNumber.HasValue && Ctx.Deps.ResearchController.GetCurrentTier(ResearchController.ResearchType.Green) >= tierNumber.Value)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState()
        {
            return new ReachTierTaskState(this);
        }

        [Serializable]
        public class ReachTierTaskState : SavedTaskState
        {
            private readonly int? tierNumber;

            private ReachTierTaskState()
            {
            }

            public ReachTierTaskState(ReachTierTask item) : base(item)
            {
                this.tierNumber = item.tierNumber;
            }

            public override Task Load()
            {
                // Passes the saved uuid so the rebuilt task gets the same uuid as the saved one;
                // LoadBase then restores the base state.
                var task = new ReachTierTask(tierNumber, uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
