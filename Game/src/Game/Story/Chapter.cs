/*
 * Provides the common base for story and tutorial chapters: each chapter has an active flag and a
 * last task, and it counts as finished once that task is fulfilled. Activation sets the flag and
 * then runs AfterActivationOrLoadAsActive, which subscribes to contract rejections. OnDestroy
 * removes that subscription. On load, the nested SavedChapterState restores the task and the flag
 * through LoadBase and runs the same hook for chapters that were active, without calling
 * OnActivate. In the mini tutorial level, rejecting a contract that has legs opens a failure
 * dialog that ends the level. The MessagePack union on SavedChapterState maps numeric ids to the
 * concrete saved-state types.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Level;
using Game.Story.Illustrations;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;
using Game.Story.Tutorial.WavesOfChaosChapters;
using Game.Tasks;
using MessagePack;
using UnityEngine;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;
using Task = Game.Tasks.Task;
using StoryChapters = Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters.FirstNewTypeTrainsChapters;

namespace Game.Story
{
    /// <summary>
    /// Subclasses supply the concrete behaviour through the virtual lifecycle hooks and their own
    /// saved-state type.
    /// </summary>
    public abstract class Chapter
    {
        /// <summary>
        /// The task whose Fulfilled flag decides IsFinished; while it is null the chapter never
        /// counts as finished, and it is persisted only as a SavedTaskReference.
        /// </summary>
        protected Task lastTask;
        /// <summary>
        /// Set by OnActivate, cleared by OnFinish and restored by LoadBase.
        /// </summary>
        protected bool active;

        /// <summary>
        /// The returned object must be of a type listed in the Union attributes on
        /// SavedChapterState, or MessagePack cannot serialize it through the abstract type.
        /// </summary>
        public abstract SavedChapterState GetSavedState();

        public bool Active => active;
        public bool CanNotBeActivatedAnymore { get; protected set; }
        public virtual bool ShouldActivate { get; protected set; }
        
        public virtual int LevelOfPriority => 1;

        // Reusable flag to make chapter usable in changing contracts
        // and to not count all reusable chapters towards chapter counter
        public virtual bool Reusable => false;

        // task that tells if chapter is finished
        // different from Task.Fulfilled because Task can change IsFulfilled after OnFinish call
        public virtual bool IsFinished()
        {
            // Returns false when no task has been assigned, so a chapter without a last task never
            // finishes through this base check.
            return lastTask != null && lastTask.Fulfilled;
        }

        public virtual void OnFixedUpdateCall()
        {

        }

        public virtual void OnRegister()
        {

        }

        public virtual void OnDestroy()
        {
            // Removes the handler added in AfterActivationOrLoadAsActive, so a destroyed chapter
            // stops opening failure dialogs; clearing lastTask also makes IsFinished return false
            // afterwards.
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            lastTask = null;
        }

        // In case of load there is only call to AfterActivationOrLoadAsActive
        public virtual void OnActivate()
        {
            // The flag is set before the hook runs, so overrides of the hook already see Active as
            // true.
            active = true;

            AfterActivationOrLoadAsActive();
        }

        /// <summary>
        /// Runs both on fresh activation and when an active chapter is loaded; overrides need to
        /// call the base so the rejection handler is still subscribed after a load.
        /// </summary>
        protected virtual void AfterActivationOrLoadAsActive()
        {
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        public virtual void OnFinish()
        {
            // Only clears the flag; the rejection handler stays subscribed until OnDestroy.
            active = false;
        }

        public virtual void OnAnotherActiveChapterUpdate(Chapter activeChapter)
        {
        }

        public virtual void OnSkip()
        {
        }

        protected TableReference TutorialTableReference =>
            Ctx.Deps.GameControllers.LocalizationController.TutorialTableReference;

        protected TableReference UiTableReference =>
            Ctx.Deps.GameControllers.LocalizationController.UiTableReference;

        /// <summary>
        /// Shows the failure dialog only when the current level script is a
        /// MiniTutorialLevelScript; in every other level a rejection is ignored here.
        /// </summary>
        private void OnContractRejected(Contract.Contract contract, ContractStatus oldStatus)
        {
            // we treat rejections usually as "accepted by default everywhere except for special occasions (mini tutorial)"
            if (Ctx.Deps.LevelController.CurrentLevel.LevelScript is not MiniTutorialLevelScript) // in tutorial, rejecting a train will cause a do-it-again notifications
                return;
            // FirstOrDefault gives null when the contract has no legs, and the null-conditional
            // then yields null, so both a leg-less contract and a first leg without a Prototype
            // return early.
            if (contract.Legs.FirstOrDefault()?.Prototype == null) // it's a do-it-again which doesn't use legs, but prototypes instead, so we only show stuff if trains have legs
                return;

            // this event is likely triggered from a text form passed to the clicked button, so we wait for the next frame
            Ctx.Deps.GameController.StartCoroutine(ShowTutorialFailedDialogDelayed());
        }
        private IEnumerator ShowTutorialFailedDialogDelayed()
        {
            // Three end-of-frame waits push the dialog three frames past the rejection, after the
            // button handling that raised it has completed.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            
            // The dialog cannot be closed, so its single button is the only way out: it raises
            // LevelCompleted for the current level, returns to the save through
            // GameController.ReturnBackToSave and hides the overlay.
            ModalDialogUiController.CreateStatic()
                .WithTitle(TutorialTableReference, "tutorial_failed")
                .WithButton(TutorialTableReference, "tutorial_finished_dialog_button_text", () =>
                {
                    Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelCompleted,
                        Ctx.Deps.LevelController.CurrentLevel);
                    GameController.ReturnBackToSave((GameController)Ctx.Deps.GameController);
                    Ctx.Deps.OverlayController.HideOverlay();
                })
                .IsCloseable(false)
                .HidesOtherUIForFocus(true)
                .Show();
        }
        
        /// <summary>
        /// Each numeric key is written into save data to identify the concrete state type, so
        /// existing keys must keep their types for old saves to load. Keys 26, 27, 32, 36, 37, 79
        /// and 92 are not assigned in this list.
        /// </summary>
        [Serializable]
        [Union (0, typeof(Level.Waves.FinishWaveChapter.SavedFinishWaveChapterState))]
        [Union (1, typeof(Level.Waves.WaveFailedChapter.SavedWaveFailedChapterState))]
        [Union (2, typeof(IllustrationCreditsChapter.SavedIllustrationCreditsChapter))]
        [Union (3, typeof(StoryChapters.AcceptContractsChapter.AcceptContractsChapterState))]
        [Union (4, typeof(StoryChapters.AfterFirstTimetableMapChapter.AfterFirstTimetableMapChapterState))]
        [Union (5, typeof(StoryChapters.AfterTryWocModeChapter.AfterTryWocModeChapterState))]
        [Union (6, typeof(StoryChapters.AutoAcceptTrainsUpgradeChapter.AutoAcceptTrainsUpgradeChapterState))]
        [Union (7, typeof(StoryChapters.BeforeContractsChapter.BeforeContractsChapterState))]
        [Union (8, typeof(StoryChapters.BeforeDispatchTrainsChapter.BeforeDispatchTrainsChapterState))]
        [Union (9, typeof(StoryChapters.BeforeFirstTrainChapter.BeforeFirstTrainChapterState))]
        [Union (10, typeof(StoryChapters.DispatchTrainsChapter.DispatchTrainChapterState))]
        [Union (11, typeof(StoryChapters.EndChapter.EndChapterState))]
        [Union (12, typeof(StoryChapters.FirstTimetableMapChapter.FirstTimetableMapChapterState))]
        [Union (13, typeof(StoryChapters.FirstTrainChapter.FirstTrainChapterState))]
        [Union (14, typeof(StoryChapters.IntroductionChapter.IntroductionChapterState))]
        [Union (15, typeof(StoryChapters.RegisterEventBasedChaptersChapter.RegisterEventBasedChaptersChapterState))]
        [Union (16, typeof(StoryChapters.RoutingChapter.RoutingChapterState))]
        [Union (17, typeof(StoryChapters.RushHourTrialChapter.StoryS8P6ChapterState))]
        [Union (18, typeof(StoryChapters.TryWocModeChapter.TryWocModeChapterState))]
        [Union (19, typeof(StoryChapters.UnlockAutoblocksChapter.UnlockAutoblocksChapterState))]
        [Union (20, typeof(StoryChapters.UnlockBasicTracksUpgradeChapter.UnlockBasicTracksUpgradeChapterState))]
        [Union (21, typeof(StoryChapters.UnlockNewStationChapter.UnlockNewStationChapterState))]
        [Union (22, typeof(StoryChapters.WaitChapter.SavedWaitChapterState))]
        [Union (23, typeof(StoryChapters.WakefieldChapter.WakefieldChapterState))]
        [Union (24, typeof(AcceptOneTimeTrainRemindingChapter.AcceptOneTimeTrainRemindingChapterState))]
        [Union (25, typeof(AutoblocksIntroductionChapter.AutoblocksIntroductionChapterState))]
        [Union (28, typeof(CommuterCreationNoteChapter.CommuterCreationNoteChapterState))]
        [Union (29, typeof(ContractAcceptedHintChapter.ContractAcceptedHintChapterState))]
        [Union (30, typeof(ContractRejectWarningChapter.ContractRejectWarningChapterState))]
        [Union (31, typeof(CycleFinishedNoteChapter.CycleFinishedNoteChapterState))]
        [Union (33, typeof(FeelFreeToExpendNoteChapter.FeelFreeToExpendNoteChapterState))]
        [Union (34, typeof(FunChapter.FunChapterState))]
        [Union (35, typeof(LearnAutoSignalChapter.LearnAutoSignalChapterState))]
        [Union (38, typeof(SinkNoteChapter.SinkNoteChapterState))]
        [Union (39, typeof(StationLimitReachedNoteChapter.StationLimitReachedNoteChapterState))]
        [Union (40, typeof(StoryS1P1Chapter.StoryS1P1ChapterState))]
        [Union (41, typeof(StoryS1P2Chapter.StoryS1P2ChapterState))]
        [Union (42, typeof(StoryS2P1Chapter.StoryS2P1ChapterState))]
        [Union (43, typeof(StoryS2P2Chapter.StoryS2P2ChapterState))]
        [Union (44, typeof(StoryS3P1Chapter.StoryS3P1ChapterState))]
        [Union (45, typeof(StoryS3P2Chapter.StoryS3P2ChapterState))]
        [Union (46, typeof(StoryS4P1Chapter.StoryS4P1ChapterState))]
        [Union (47, typeof(StoryS4P2Chapter.StoryS4P2ChapterState))]
        [Union (48, typeof(StoryS4P3Chapter.StoryS4P3ChapterState))]
        [Union (49, typeof(StoryS4P4Chapter.StoryS4P4ChapterState))]
        [Union (50, typeof(StoryS5P1Chapter.StoryS5P1ChapterState))]
        [Union (51, typeof(StoryS5P2Chapter.StoryS5P2ChapterState))]
        [Union (52, typeof(StoryS5P3C1Chapter.StoryS5P3C1ChapterState))]
        [Union (53, typeof(StoryS5P3C2Chapter.StoryS5P3C2ChapterState))]
        [Union (54, typeof(StoryS6P1Chapter.StoryS6P1ChapterState))]
        [Union (55, typeof(StoryS6P2Chapter.StoryS6P2ChapterState))]
        [Union (56, typeof(StoryS6P3Chapter.StoryS6P3ChapterState))]
        [Union (57, typeof(StoryS6P4Chapter.StoryS6P4ChapterState))]
        [Union (58, typeof(StoryS7P10Chapter.StoryS7P10ChapterState))]
        [Union (59, typeof(StoryS7P1Chapter.StoryS7P1ChapterState))]
        [Union (60, typeof(StoryS7P2Chapter.StoryS7P2ChapterState))]
        [Union (61, typeof(StoryS7P3Chapter.StoryS7P3ChapterState))]
        [Union (62, typeof(StoryS7P4Chapter.StoryS7P4ChapterState))]
        [Union (63, typeof(StoryS7P5Chapter.StoryS7P5ChapterState))]
        [Union (64, typeof(StoryS7P6Chapter.StoryS7P6ChapterState))]
        [Union (65, typeof(StoryS7P7Chapter.StoryS7P7ChapterState))]
        [Union (66, typeof(StoryS7P8Chapter.StoryS7P8ChapterState))]
        [Union (67, typeof(StoryS7P9Chapter.StoryS7P9ChapterState))]
        [Union (68, typeof(StoryS8P1Chapter.StoryS8P1ChapterState))]
        [Union (69, typeof(StoryS8P2Chapter.StoryS8P2ChapterState))]
        [Union (70, typeof(StoryS8P3Chapter.StoryS8P3ChapterState))]
        [Union (71, typeof(StoryS8P4Chapter.StoryS8P4ChapterState))]
        [Union (72, typeof(StoryS8P5Chapter.StoryS8P5ChapterState))]
        [Union (73, typeof(StoryS9P2Chapter.StoryS9P2ChapterState))]
        [Union (74, typeof(SwitchBreakNoteChapter.SwitchBreakNoteChapterState))]
        [Union (75, typeof(SwitchBuiltChapter.SwitchBuiltChapterState))]
        [Union (76, typeof(SystemUpgradeUnlockedNote.SystemUpgradeUnlockedNoteState))]
        [Union (77, typeof(TrackSpeedUpgradedChapter.TrackSpeedUpgradedChapterState))]
        [Union (78, typeof(TrainCrashedNoteChapter.TrainCrashedNoteChapterState))]
        [Union (80, typeof(TrainPenaltyChapter.TrainPenaltyChapterState))]
        [Union (81, typeof(TunnelBuiltChapter.TunnelBuiltChapterState))]
        [Union (82, typeof(UnlockAutomaticRoutingChapter.UnlockAutomaticRoutingChapterState))]
        [Union (83, typeof(UnlockCoachYardNoteChapter.UnlockCoachYardNoteChapterState))]
        [Union (84, typeof(UnlockFasterTracksNoteChapter.UnlockFasterTracksNoteState))]
        [Union (85, typeof(UnlockMoreOfferedContractsChapter.UnlockMoreOfferedContractsChapterState))]
        [Union (86, typeof(UnlockSensorsNoteChapter.UnlockSensorsNoteChapterState))]
        [Union (87, typeof(UseAutoSignalReminderChapter.UseAutoSignalReminderChapterState))]

        [Union(88, typeof(FirstFreightTrainSpawnedChapter.FirstFreightTrainSpawnedChapterState))]
        [Union(89, typeof(FirstInterCityTrainSpawnedChapter.FirstInterCityTrainSpawnedChapterState))]
        [Union(90, typeof(FirstOneOffFreightTrainSpawnedChapter.FirstOneOffFreightTrainSpawnedChapterState))]
        [Union(91, typeof(FirstOneOffNotFreightTrainSpawnedChapter.FirstOneOffNotFreightTrainSpawnedChapterState))]
        [Union(93, typeof(FirstUrbanTrainSpawnedChapter.FirstUrbanTrainSpawnedChapterState))]

        [Union(94, typeof(MoreTrainsSpawnedWocChapter.MoreTrainsSpawnedWocChapterState))]
        [Union(95, typeof(NoTrainsInTimeoutRiskChapter.NoTrainsInTimeoutRiskChapterState))]
        [Union(96, typeof(PlatformsRiskFinishedChapter.PlatformsRiskFinishedChapterState))]
        [Union(97, typeof(RunOutOfPlatformsRiskChapter.RunOutOfPlatformsRiskChapterState))]
        [Union(98, typeof(RushHourTrialPassedChapter.RushHourTrialPassedChapterState))]
        [Union(99, typeof(TrainAlmostTimedOutChapter.TrainAlmostTimedOutChapterState))]
        [Union(100, typeof(WaveFailedNoteChapter.WaveFailedNoteChapterState))]
        [Union(101, typeof(WaveFinishedNoteChapter.WaveFinishedNoteChapterState))]
        [Union(102, typeof(WavesOfChaosChapter.WavesOfChaosChapterState))]

        [Union(103, typeof(ReachTierChapter.ReachTierChapterState))]
        [Union(104, typeof(TierReachedHintChapter.TierReachedHintChapterState))]

        [Union(105, typeof(ContractRejectedHintChapter.ContractRejectedHintChapterState))]
        [Union(106, typeof(AcceptContractsReminderChapter.AcceptContractsReminderChapterState))]
        [Union(107, typeof(RedCategoryHintChapter.RedCategoryHintChapterState))]
        [Union(108, typeof(RedContractsHintChapter.RedContractsHintChapterState))]
        [Union(109, typeof(BuildDispatcherOfficeHintChapter.BuildDispatcherOfficeHintChapterState))]
        public abstract class SavedChapterState
        {
            // Snapshot of the chapter's active flag at save time.
            protected bool active;
            // Stays null when the chapter had no last task, and LoadBase then leaves the loaded
            // chapter's task unset.
            protected Task.SavedTaskReference lastTaskReference;

            // Implementations build the concrete chapter and call LoadBase to restore the shared
            // fields.
            public abstract Chapter Load();

            protected SavedChapterState()
            {
            }

            // Captures the base fields from a live chapter; it reads the protected fields directly
            // because the nested class has access to them.
            protected SavedChapterState(Chapter item)
            {
                if (item.lastTask != null)
                {
                    lastTaskReference = new Task.SavedTaskReference(item.lastTask);
                }

                active = item.active;
            }

            // Call this on a newly built chapter: it restores the task through its reference and
            // then the active flag.
            protected void LoadBase(Chapter item)
            {
                if (lastTaskReference != null)
                {
                    item.lastTask = lastTaskReference.GetTask();
                }

                item.active = active;
                // An active chapter gets only AfterActivationOrLoadAsActive, not OnActivate, so
                // work that a subclass does in OnActivate is not repeated on load.
                if (item.Active)
                {
                    item.AfterActivationOrLoadAsActive();
                }
            }
        }
    }
}
