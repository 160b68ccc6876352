/*
 * Narrative tutorial chapter that, on activation, plays a narration if the timetable map has
 * already been played and otherwise finishes itself at once; the flag is kept through its saved
 * state.
 */
using Game.Context;
using Game.Narrations;
using System;

namespace Game.Story.Tutorial
{
    public class AfterFirstTimetableMapChapter : NarrativeChapter
    {
        /// <summary>
        /// Set from outside this class, copied into the saved state and restored on load.
        /// </summary>
        public bool HasPlayedTimetableMap;
        public override void OnActivate()
        {
            base.OnActivate();
            if (this.HasPlayedTimetableMap)
            {
                RunNarration(new NarrationDefinition("back_to_prague", false).Immediately());
                return;
            }
            // StoryController sets activeChapter before it calls OnActivate, so this finishes and
            // removes this chapter.
            Ctx.Deps.StoryController.FinishChapter();
        }
        public override SavedChapterState GetSavedState() => new AfterFirstTimetableMapChapterState(this);

        [Serializable]
        public class AfterFirstTimetableMapChapterState : SavedNarrativeChapterState
        {
            private bool hasPlayedTimetableMap;
            private AfterFirstTimetableMapChapterState() { }
            public AfterFirstTimetableMapChapterState(AfterFirstTimetableMapChapter item) : base(item)
            {
                hasPlayedTimetableMap = item.HasPlayedTimetableMap;
            }
            public override Chapter Load()
            {
                var chapter = new AfterFirstTimetableMapChapter() { HasPlayedTimetableMap = this.hasPlayedTimetableMap };
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
