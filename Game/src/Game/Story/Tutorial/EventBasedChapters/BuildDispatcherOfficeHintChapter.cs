/*
 * Plays the dispatcher office hint narration when the dispatcher office hint trigger fires.
 * OnTrigger accepts every firing, and activation clears the trigger after starting the narration.
 * The chapter keeps the base Reusable value. Its saved state carries the trigger's own state, and
 * Load rebuilds the chapter through the public constructor, which installs a fresh trigger, before
 * calling LoadBase.
 */
using System;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class BuildDispatcherOfficeHintChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        public BuildDispatcherOfficeHintChapter() {
            SetTrigger(new BuildDispatcherOfficeHintTrigger());
        }

        protected override bool OnTrigger(object context) {
            return true;
        }
        
        public override void OnActivate() {
            base.OnActivate();

            RunNarration(new NarrationDefinition("build_dispatcher_office_hint").Immediately());
            trigger.Clear();
        }

        public override SavedChapterState GetSavedState() {
            return new BuildDispatcherOfficeHintChapterState(this);
        }

        [Serializable]
        public class BuildDispatcherOfficeHintChapterState : TriggerBasedChapterState
        {
    
            private BuildDispatcherOfficeHintChapterState() { }

            public BuildDispatcherOfficeHintChapterState(BuildDispatcherOfficeHintChapter item) : base(item) {
                // The cast requires the chapter's trigger to be a
                // BuildDispatcherOfficeHintTrigger; any other type throws InvalidCastException.
                trigger = new BuildDispatcherOfficeHintTrigger.BuildDispatcherOfficeHintTriggerState((BuildDispatcherOfficeHintTrigger)item.trigger);
            }

            public override Chapter Load() {
                var chapter = new BuildDispatcherOfficeHintChapter();
                LoadBase(chapter);
                return chapter;
            }
        }    
    }
}
