/*
 * The constructor reads the unlock threshold for the requested tier from the category's tier
 * configuration and passes it to SetActionToDo. EvaluateState compares the category's current tier
 * with tierNumber. Only tier numbers 1, 2 and 3 are accepted. The saved state stores the category
 * and tier number, so the threshold is read again from the configuration on load.
 */
using System;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;

namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Validates if a research category reached the given tier
    /// </summary>
    public class ReachTierSubTask : SubTask
    {
        private readonly ResearchController.ResearchType categoryType;
        private readonly int tierNumber;

        public ReachTierSubTask(ResearchController.ResearchType categoryType, int tierNumber)
        {
            this.categoryType = categoryType;
            this.tierNumber = tierNumber;
            SetDescription();

            // Tiers 1, 2 and 3 select the matching threshold. Any other number, for example 0 or
            // 4, throws ArgumentException, which also makes loading such a saved state fail.
            int threshold = tierNumber switch
            {
                1 => Ctx.Deps.ResearchController.UpgradeTiersConfigurations[categoryType].Tier1UnlockThreshold,
                2 => Ctx.Deps.ResearchController.UpgradeTiersConfigurations[categoryType].Tier2UnlockThreshold,
                3 => Ctx.Deps.ResearchController.UpgradeTiersConfigurations[categoryType].Tier3UnlockThreshold,
                _ => throw new ArgumentException("No tier found with this number"),
            };
            SetActionToDo(threshold);
        }

        protected override string LsKey => "subtask_reach_tier";

        public override Board.IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.GameObject UiElementToTag => null;

        public override string NarrationKey => "gain_tier2_green_points";

        public override bool HasNarrationStart => true;

        public override bool HasNarrationEnd => true;

        public override bool RequiresAction => false;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.ResearchController.GetCurrentTier(categoryType, false) < tierNumber )
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Done;
        }



        public override SavedSubTaskState GetSavedState()
        {
            return new ReachTierSubTaskState(this);
        }

        [System.Serializable]
        public class ReachTierSubTaskState : SavedSubTaskState
        {
            private readonly ResearchController.ResearchType categoryType;
            private readonly int tierNumber;

            private ReachTierSubTaskState()
            { }

            public ReachTierSubTaskState(ReachTierSubTask item) : base(item)
            {
                this.categoryType = item.categoryType;
                this.tierNumber = item.tierNumber;
            }

            public override SubTask Load()
            {
                // Reruns the constructor, so the threshold comes from the current configuration
                // and a missing category entry fails here as well.
                ReachTierSubTask subTask = new ReachTierSubTask(categoryType, tierNumber);

                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
