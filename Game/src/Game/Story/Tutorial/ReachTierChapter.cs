/*
 * A timer-triggered chapter whose OnTrigger accepts every trigger. On activation it plays an intro
 * narration at once, and AfterActivationOrLoadAsActive zeroes time and subscribes to narration
 * stops. When that narration ends, a ReachTierTask for the stored category and tier becomes
 * lastTask. Finishing registers UnlockBasicTracksUpgradeChapter with a zero timer. The state saves
 * the trigger state, the category and the tier.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;
using Game.Tasks;
using Utils.Extensions;

namespace Game.Story.Tutorial
{
    public class ReachTierChapter : TriggerBasedChapter<object>
    {
        private readonly ResearchController.ResearchType categoryType;
        private readonly int tierNumber;

        protected override bool DelayedActivationAllowed => false;

        public override int LevelOfPriority => 0;

        /// <summary>
        /// Only this public constructor sets a trigger. Load uses the private constructor, so a
        /// loaded chapter gets no trigger here.
        /// </summary>
        public ReachTierChapter(Timer timer, ResearchController.ResearchType categoryType, int tierNumber) : this(categoryType, tierNumber)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        private ReachTierChapter(ResearchController.ResearchType categoryType, int tierNumber)
        {
            this.categoryType = categoryType;
            this.tierNumber = tierNumber;
        }

        protected override bool OnTrigger(object context)
        {
            return true;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
        }

        private void OnNarrationStopped(Narration narration)
        {
            // The voiceover id is fixed and does not depend on categoryType or tierNumber.
            if (narration.Voiceover.Equals("reach_tier2_green_category_intro"))
            {
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(ReachTierTask.Create(categoryType, tierNumber));
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            // This is the same voiceover id that OnNarrationStopped waits for, so the two strings
            // must match for the task to appear.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("reach_tier2_green_category_intro").Immediately());
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.StoryController.RegisterChapter(new UnlockBasicTracksUpgradeChapter(new Timer(TimeSpan.Zero, TimeSpan.Zero)));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        public override SavedChapterState GetSavedState()
        {
            return new ReachTierChapterState(this);
        }

        [Serializable]
        public class ReachTierChapterState : TriggerBasedChapterState
        {
            private ResearchController.ResearchType categoryType;
            private int tierNumber;

            private ReachTierChapterState()
            {
            }

            public ReachTierChapterState(ReachTierChapter item) : base(item)
            {
                // The cast requires trigger to be a TimerTrigger, which the public constructor
                // guarantees.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
                categoryType = item.categoryType;
                tierNumber = item.tierNumber;
            }

            public override Chapter Load()
            {
                var chapter =
                    new ReachTierChapter(categoryType, tierNumber);
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
