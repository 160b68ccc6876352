/*
 * Introduces autoblocks with a narration once an autoblock purchase fires the trigger, but only
 * while the story controller still holds an unlock-autoblocks or an unlock-new-station chapter.
 */
using System;
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class AutoblocksIntroductionChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public AutoblocksIntroductionChapter() {
            SetTrigger(new AutoblockBoughtTrigger());
        }

        protected override bool OnTrigger(object context) {
            // Once neither chapter is found, the flag is set and nothing here clears it, so every
            // later firing returns false. For example, two null lookups set the flag and give
            // false; if either chapter is present, the result is true unless an earlier call
            // already set the flag.
            if (Ctx.Deps.StoryController.GetChapter<UnlockAutoblocksChapter>() == null && Ctx.Deps.StoryController.GetChapter<UnlockNewStationChapter>() == null) {
                CanNotBeActivatedAnymore = true;
            }

            return !CanNotBeActivatedAnymore;
        }

        public override void OnActivate() {
            base.OnActivate();
            
            RunNarration(new NarrationDefinition("autoblocks_intro").Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() {
            return new AutoblocksIntroductionChapterState(this);
        }

        [Serializable]
        public class AutoblocksIntroductionChapterState : TriggerBasedChapterState
        {
    
            private AutoblocksIntroductionChapterState() { }

            public AutoblocksIntroductionChapterState(AutoblocksIntroductionChapter item) : base(item) { }

            public override Chapter Load() {
                var chapter = new AutoblocksIntroductionChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
