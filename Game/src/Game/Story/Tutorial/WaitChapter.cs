/*
 * Activates at once and finishes as soon as game time passes a deadline set at activation from the
 * given wait.
 */
using System;
using Game.Context;

namespace Game.Story.Tutorial
{
    public class WaitChapter : Chapter
    {
        /// <summary>
        /// Holds the wait length until OnActivate, then the absolute game time to finish after; the
        /// saved state copies whichever value is held.
        /// </summary>
        private TimeSpan waitUntil;
        
        public WaitChapter(TimeSpan waitTime)
        {
            waitUntil = waitTime;
        }
        
        public override bool ShouldActivate => true;
        
        public override void OnActivate()
        {
            base.OnActivate();
            // Example: a 5 minute wait activated at 10:00 game time gives a 10:05 deadline.
            waitUntil = Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(waitUntil);
        }

        public override bool IsFinished()
        {
            // Strictly greater, so the chapter finishes only after the deadline, and never while
            // inactive.
            return Active && Ctx.Deps.GameControllers.TimeController.CurrentTime > waitUntil;
        }
        
        public override SavedChapterState GetSavedState() => new SavedWaitChapterState(this);

        [Serializable]
        public class SavedWaitChapterState : SavedChapterState
        {
            private readonly TimeSpan waitUntil;

            private SavedWaitChapterState() {}

            public SavedWaitChapterState(WaitChapter item) : base(item)
            {
                waitUntil = item.waitUntil;
            }

            public override Chapter Load()
            {
                var chapter = new WaitChapter(waitUntil);
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
