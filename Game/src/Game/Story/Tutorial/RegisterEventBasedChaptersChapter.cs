/*
 * Registers a fixed set of event-based hint, note and story chapters with StoryController when it
 * activates, then reports itself finished. OnRegister also sets the hints controller's
 * DoNotShowAgain flag to true. Several chapters receive a Timer built from two TimeSpan values,
 * and others receive plain numbers or no arguments. The state class adds no fields of its own, and
 * Load rebuilds a fresh instance through LoadBase.
 */
using System;
using Game.Context;
using Game.Railroad;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters;
using Utils.Extensions;

namespace Game.Story.Tutorial
{
    public class RegisterEventBasedChaptersChapter : NarrativeChapter
    {
        /// <summary>
        /// This is the only finish condition, and it is not stored by the state class.
        /// </summary>
        private bool chaptersWereRegistered;
        
        public override void OnRegister()
        {
            base.OnRegister();
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = true;
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // The station is looked up by name and passed only to UnlockNewStationChapter.
            Station holesovice = Ctx.Deps.StationRepository.GetStationByName("Holesovice");
            
            // Each chapter is registered here in a single call, and the registration order follows
            // these lines.
            Ctx.Deps.StoryController.RegisterChapter(new FirstFreightTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new FirstInterCityTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new FirstUrbanTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new FirstOneOffFreightTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new FirstOneOffNotFreightTrainSpawnedChapter());
            Ctx.Deps.StoryController.RegisterChapter(new UnlockNewStationChapter(holesovice, 2000, 3, new Timer(TimeSpan.FromMinutes(40), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new UnlockAutomaticRoutingChapter(15));
            Ctx.Deps.StoryController.RegisterChapter(new LearnAutoSignalChapter());
            Ctx.Deps.StoryController.RegisterChapter(new StoryS1P1Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new CycleFinishedNoteChapter());
            Ctx.Deps.StoryController.RegisterChapter(new TrackSpeedUpgradedChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new ContractAcceptedHintChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new TunnelBuiltChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new FunChapter(new Timer(TimeSpan.FromMinutes(70), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new ContractRejectWarningChapter(new Timer(TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new SinkNoteChapter());
            Ctx.Deps.StoryController.RegisterChapter(new SwitchBreakNoteChapter(5));
            Ctx.Deps.StoryController.RegisterChapter(new StationLimitReachedNoteChapter());
            Ctx.Deps.StoryController.RegisterChapter(new TrainPenaltyChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new AutoblocksIntroductionChapter());
            Ctx.Deps.StoryController.RegisterChapter(new SystemUpgradeUnlockedNote(new Timer(TimeSpan.Zero, TimeSpan.Zero)));
            Ctx.Deps.StoryController.RegisterChapter(new TierReachedHintChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new ContractRejectedHintChapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new AcceptContractsReminderChapter(new Timer(TimeSpan.FromMinutes(60), TimeSpan.FromMinutes(5))));
            Ctx.Deps.StoryController.RegisterChapter(new RedCategoryHintChapter(new Timer(TimeSpan.Zero, TimeSpan.Zero)));
            Ctx.Deps.StoryController.RegisterChapter(new BuildDispatcherOfficeHintChapter());
            // The flag is set only after every registration call returns, so an exception partway
            // through leaves the chapter unfinished.
            chaptersWereRegistered = true;
        }

        /// <summary>
        /// Ignores base.IsFinished, so this chapter finishes once OnActivate has run to the end.
        /// </summary>
        public override bool IsFinished()
        {
            return chaptersWereRegistered;
        }

        public override SavedChapterState GetSavedState()
        {
            return new RegisterEventBasedChaptersChapterState(this);
        }

        [Serializable]
        public class RegisterEventBasedChaptersChapterState : SavedNarrativeChapterState
        {
            private RegisterEventBasedChaptersChapterState()
            {
            }

            /// <summary>
            /// Only the base state is captured, because the chapter holds nothing besides its flag.
            /// </summary>
            public RegisterEventBasedChaptersChapterState(RegisterEventBasedChaptersChapter item) : base(item)
            {
                
            }

            public override Chapter Load()
            {
                // The new instance starts with chaptersWereRegistered false and gets its base
                // state from LoadBase.
                var chapter = new RegisterEventBasedChaptersChapter();
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
