/*
 * Introduces automatic routing once an UnlockAutomaticRoutingTrigger, built with a click count,
 * fires, unless AutomaticRouting has already been researched. Activation plays an intro narration
 * directly through NarrationController. A NarrationStopped handler, subscribed in
 * AfterActivationOrLoadAsActive and removed in OnDestroy, adds the unlock task when that intro
 * ends. Because of where it is subscribed, the handler is also in place after loading with the
 * chapter active. Finishing registers a UseAutoSignalReminderChapter. The saved state keeps the
 * click count and the trigger's state.
 */
using Game.Context;
using Game.Narrations;
using Game.Story.Triggers;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Introduce automatic routing, unless it has been researched already
    /// </summary>
    public class UnlockAutomaticRoutingChapter : TriggerBasedChapter<object>
    {
        protected override bool DelayedActivationAllowed => false;

        /// <summary>
        /// Kept so the saved state can rebuild the same trigger threshold on load.
        /// </summary>
        private readonly int numOfClicksToTrigger;

        public UnlockAutomaticRoutingChapter(int numOfClicksToTrigger)
        {
            this.numOfClicksToTrigger = numOfClicksToTrigger;
            SetTrigger(new UnlockAutomaticRoutingTrigger(numOfClicksToTrigger));
        }

        protected override bool OnTrigger(object context)
        {
            // Once the research is found, CanNotBeActivatedAnymore latches true, and every later
            // call returns false without needing the research check to pass again.
            if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting))
            {
                CanNotBeActivatedAnymore = true;
            }

            return !CanNotBeActivatedAnymore;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Subscribing here rather than in OnActivate makes the handler exist both after
            // activation and after loading as active.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // Show intro narration first, when it's stopped, add new special task
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("unlock_automatic_routing_intro").Immediately());
            trigger.Clear();
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Only the end of this specific intro adds the task; any other narration that stops is
            // ignored.
            if (narration.Voiceover == "unlock_automatic_routing_intro")
            {
                // The returned task is stored in lastTask.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(global::Game.Tasks.UnlockAutomaticRoutingUpgradeTask.Create());
            }
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // Register the auto signal reminder as it comes directly after this one
            var timer = new Timer(System.TimeSpan.Zero, System.TimeSpan.FromMinutes(5));
            // 15 becomes the reminder trigger's numOfClicksToTrigger, and the timer built above
            // goes to the same trigger.
            Ctx.Deps.StoryController.RegisterChapter(new UseAutoSignalReminderChapter(15, timer));
        }
        
        public override void OnDestroy()
        {
            base.OnDestroy();
            // Removes the handler so it does not outlive the chapter and add tasks later.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        [System.Serializable]
        public class UnlockAutomaticRoutingChapterState : TriggerBasedChapterState
        {
            private int numOfClicksToTrigger;

            private UnlockAutomaticRoutingChapterState()
            {
            }

            public UnlockAutomaticRoutingChapterState(UnlockAutomaticRoutingChapter item) : base(item)
            {
                numOfClicksToTrigger = item.numOfClicksToTrigger;
                trigger = new UnlockAutomaticRoutingTrigger.UnlockAutomaticRoutingTriggerState(
                    (UnlockAutomaticRoutingTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The public constructor creates a new trigger with the saved click count before
                // LoadBase applies the saved chapter fields.
                var chapter = new UnlockAutomaticRoutingChapter(numOfClicksToTrigger);
                LoadBase(chapter);
                return chapter;
            }
        }
        public override SavedChapterState GetSavedState()
        {
            return new UnlockAutomaticRoutingChapterState(this);
        }
    }
}
