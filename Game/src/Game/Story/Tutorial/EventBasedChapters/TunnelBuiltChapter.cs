/*
 * Narrates tunnel construction with one of two randomly picked narrations whenever a timed
 * TunnelBuiltTrigger fires. OnTrigger accepts every context, Reusable is always true, and the
 * trigger is cleared after each activation so the next tunnel can fire it again. The saved state
 * stores both the narration picker and the trigger. Load uses the private constructor, which sets
 * up the narrations but no trigger, copies the saved picker back in, and then calls LoadBase.
 */
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Narrate when tunnel is built
    /// </summary>
    public class TunnelBuiltChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;
        public override bool Reusable => true;

        /// <summary>
        /// Chains to the private constructor first, so the narrations are registered before the
        /// timed trigger is attached.
        /// </summary>
        public TunnelBuiltChapter(Timer timer) : this()
        {
            SetTrigger(new TunnelBuiltTrigger(timer));
        }

        private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();

        private TunnelBuiltChapter()
        {
            narrations.WithNarration("tunnel_built1", false)
                .WithNarration("tunnel_built2", false);
        }

        protected override bool OnTrigger(object context)
        {
            // Every tunnel event is accepted, including one with a null context.
            return true;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            // Clears the flag and pauses the timer, so only another tunnel event can reactivate
            // the chapter.
            trigger.Clear();
        }


        [System.Serializable]
        public class TunnelBuiltChapterState : TriggerBasedChapterState
        {
            private MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

            private TunnelBuiltChapterState()
            {
            }

            public TunnelBuiltChapterState(TunnelBuiltChapter item) : base(item)
            {
                // Captures the picker so Load can copy it back into the rebuilt chapter's
                // narrations.
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                // The trigger is saved explicitly because the private constructor used by Load
                // attaches none.
                trigger = new TunnelBuiltTrigger.TunnelBuiltTriggerState((TunnelBuiltTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                var chapter = new TunnelBuiltChapter();
                // The null-conditional call skips restoring when no picker was saved, leaving the
                // two narrations set up by the constructor.
                narrations?.Load(chapter.narrations);
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new TunnelBuiltChapterState(this);
        }
    }
}
