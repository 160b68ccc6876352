/*
 * Defines a chapter that always asks to activate and finishes once an illustration has ended.
 * OnActivate subscribes to the illustration-ended event, the handler sets the finish flag, and
 * OnFinish unsubscribes, so the chapter only listens while it is active.
 */
using System;
using Game.Context;

namespace Game.Story
{
    public abstract class IllustrationChapter : Chapter
    {
        private bool illustrationFinished;
        public override bool ShouldActivate => true;

        public override bool IsFinished()
        {
            return illustrationFinished;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
        }

        /// <summary>
        /// The id is ignored, so whichever illustration ends first finishes the chapter; an
        /// override can filter by id and call base.
        /// </summary>
        protected virtual void IllustrationEnded(string id)
        {
            illustrationFinished = true;
        }

        [Serializable]
        public abstract class IllustrationChapterSaveState : SavedChapterState
        {
            protected IllustrationChapterSaveState()
            {
            }

            public IllustrationChapterSaveState(Chapter item) : base(item)
            {
            }
        }
    }
}
