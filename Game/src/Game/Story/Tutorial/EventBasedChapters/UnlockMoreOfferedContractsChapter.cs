using Game.Context;
using Game.Narrations;
using Game.Tasks;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Starts the quest that unlocks more offered contracts.
    /// </summary>
    public class UnlockMoreOfferedContractsChapter : Chapter
    {
        // This chapter should start in between some story quests but when story chapters are primary ones,
        // there should be some story chapter which activates this at the right moment and that's slightly different from
        // triggers logic
        public override bool ShouldActivate => true;

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Subscribed after activation and on load as active, so a reload during the intro
            // still adds the task.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Show intro narration first, when it's stopped, add new special task
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_more_offered_contracts_intro").Immediately());
        }
        
        public override void OnFinish()
        {
            base.OnFinish();
            // Register next chapter
            Ctx.Deps.StoryController.RegisterChapter(new StoryS5P3C1Chapter());
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Unsubscribes so a destroyed chapter no longer reacts to narrations.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Only the intro's voiceover adds the task.
            if (narration.Voiceover.Equals("unlock_more_offered_contracts_intro"))
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UnlockMoreOfferedContractsTask.Create());
        }

        [System.Serializable]
        public class UnlockMoreOfferedContractsChapterState : SavedChapterState
        {
            private UnlockMoreOfferedContractsChapterState()
            {
            }

            public UnlockMoreOfferedContractsChapterState(UnlockMoreOfferedContractsChapter item) : base(item)
            {
            }

            public override Chapter Load()
            {
                // No trigger to restore, so only the base chapter state is loaded.
                var chapter = new UnlockMoreOfferedContractsChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new UnlockMoreOfferedContractsChapterState(this);
        }
    }
}
