/*
 * Chapter that, on activation, runs the base illustration activation and then asks the
 * illustration controller to start the credits illustration. Its saved form carries only the base
 * chapter state.
 */
using System;
using Game.Context;
using Game.Story.Triggers;

namespace Game.Story.Illustrations
{
    public class IllustrationCreditsChapter : IllustrationChapter
    {
        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.IllustrationController.StartCreditsIllustration();
        }

        public override Chapter.SavedChapterState GetSavedState()
        {
            return new SavedIllustrationCreditsChapter(this);
        }
        
        [Serializable]
        public class SavedIllustrationCreditsChapter : IllustrationChapterSaveState
        {
            private SavedIllustrationCreditsChapter()
            { }

            public SavedIllustrationCreditsChapter(Chapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // Nothing is read back from the saved fields here; loading always yields a fresh
                // credits chapter.
                return new IllustrationCreditsChapter();
            }
        }
    }
}
