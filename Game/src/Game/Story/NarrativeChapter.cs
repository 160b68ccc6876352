/*
 * Defines a chapter that always asks to activate and finishes when the last narration it started
 * has finished, or when the base chapter says it is finished. Skipping stops that narration only
 * while it is still the one playing. The save state keeps a reference to that narration, which is
 * restored through LoadBase.
 */
using System;
using Game.Context;

namespace Game.Story
{
    public abstract class NarrativeChapter : Chapter
    {
        private Narrations.Narration lastNarration;

        public override bool ShouldActivate => true;

        public override bool IsFinished()
        {
            // && binds tighter than ||; with no narration started, the result comes from the base
            // check alone.
            return lastNarration != null && lastNarration.Finished || base.IsFinished();
        }

        protected void RunNarration(Narrations.NarrationDefinition definition)
        {
            // Each call replaces the previous narration, so only the most recent one decides when
            // the chapter is finished.
            lastNarration = Ctx.Deps.NarrationController.Play(definition);
        }

        public override void OnSkip()
        {
            base.OnSkip();
            // This check keeps a skip from stopping a narration this chapter did not start last.
            if (Ctx.Deps.NarrationController.IsPlaying(lastNarration))
            {
                Ctx.Deps.NarrationController.StopPlaying();
            }
        }

        [Serializable]
        public abstract class SavedNarrativeChapterState : SavedChapterState
        {
            protected readonly Narrations.Narration.SavedNarrationReference lastNarrationReference;

            protected SavedNarrativeChapterState()
            {
            }

            protected SavedNarrativeChapterState(NarrativeChapter item) : base(item)
            {
                if (item.lastNarration != null)
                {
                    lastNarrationReference = new Narrations.Narration.SavedNarrationReference(item.lastNarration);
                }
            }

            protected void LoadBase(NarrativeChapter item)
            {
                base.LoadBase(item);
                // Without a saved reference, lastNarration stays null and finishing falls back to
                // the base check.
                if (lastNarrationReference != null)
                {
                    item.lastNarration = lastNarrationReference.Load();
                }
            }
        }
    }
}
