/*
 * Runs a timer-triggered story step in which the player answers an offer through chained modal
 * dialogs while time is held at zero speed and the screen is blacked out. Activation plays the
 * opening narration and parks the trigger's timer; each opening narration's end opens its dialog,
 * and the dialog buttons start further narrations, may pay a reward and record the choice on the
 * campaign script. When an ending narration stops, game time and the timer resume, and
 * OnFixedUpdateCall later lifts the blackout and runs the closing narration once. Dialog keys and
 * progress flags live in fields that the saved state copies, so a load can rebuild the open
 * dialog.
 */
using System;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.InGame.InfoPanel.Variants;
using static Game.Level.Campaign;
using Game.Narrations;
using Game.Story;
using Game.Story.Triggers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Record-offer step. It shows up to two choice dialogs with time paused and the screen dark.
    /// It may pay a reward, then waits for the timer before the closing narration.
    /// </summary>
    public class StoryS7P1Chapter : TriggerBasedChapter<object>
    {   
        /// <summary>
        /// Selects the dialog layout (1, 2 or 3) in ShowDialog; other values show nothing.
        /// </summary>
        private int dialogNum;
        /// <summary>
        /// The key fields are written by ShowDialog and read back by AfterActivationOrLoadAsActive;
        /// they stay null, and dialogNum stays 0, until the first dialog is requested.
        /// </summary>
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;
        /// <summary>
        /// Set only by OnOfferFinished; it gates both the restore on load and the closing
        /// narration.
        /// </summary>
        private bool hasOfferFinished;
        /// <summary>
        /// Guards the closing narration so it runs once, and is saved so a load does not replay it.
        /// </summary>
        private bool hasJozicReturned;
        /// <summary>
        /// Holds the last choice made in dialog 2 or 3 and selects the accepted or rejected closing
        /// narration.
        /// </summary>
        private bool hasHelpedMilos;

        private EndOfDemoScreen modal;

        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;
        
        /// <summary>
        /// Every context the trigger passes is accepted, so the timer alone decides when this step
        /// fires.
        /// </summary>
        protected override bool OnTrigger(object context) {
            return true;
        }
        
        /// <summary>
        /// Only this constructor sets a trigger; the private one below leaves it for the load path.
        /// </summary>
        public StoryS7P1Chapter(Timer timer) {
            SetTrigger(new TimerTrigger(timer));
        }
        
        // serialization
        private StoryS7P1Chapter() {}

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();
            // These handlers are attached on both activation and load, and OnDestroy detaches the
            // same two.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
            
            // Until a choice ends the offer, loading restores the blackout, the current dialog and
            // paused time.
            if (!hasOfferFinished) {
                Ctx.Deps.OverlayController.ShowBlackoutOverlay(0);
                // Right after activation dialogNum is 0 and the keys are null, so this call shows
                // nothing; the first dialog appears only when the opening narration stops.
                ShowDialog(dialogNum, dialogDescriptionKey, dialogButton1Text, dialogButton2Text);
                Ctx.Deps.GameControllers.TimeController.PauseTime(false);
                // A speed constraint of 0 keeps time stopped through all dialogs until an ending
                // narration sets it back to null.
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0; 
            }
        }
        
        private void OnNarrationStarted(Narration narration)
        {
            // Every GenericModal in the scene is hidden whenever any narration starts, including
            // the narrations started by the dialog buttons themselves.
            UnityEngine.Object.FindObjectsOfType<Hud.Modals.GenericModal>()
                .ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration) {
            // Narrations are told apart by their voiceover key; keys not listed here are ignored.
            switch (narration.Voiceover) {
                // This narration is the one played by OnActivate, so its end opens dialog 1.
                case "record_offer_dialog1_narration1":
                    ShowDialog(1, "modal_record_offer_dialog1_desc", "modal_record_offer_dialog1_btn1_txt", "modal_record_offer_dialog1_btn2_txt");
                    break;
                // Dialog 2 and dialog 3 open only after the opening narration chosen in dialog 1
                // has finished, not at the button press.
                case "record_offer_dialog2_narration1":
                    ShowDialog(2, "modal_record_offer_dialog2_desc", "modal_record_offer_dialog2_btn1_txt", "modal_record_offer_dialog2_btn2_txt");
                    break;
                case "record_offer_dialog3_narration1":
                    ShowDialog(3, "modal_record_offer_dialog3_desc", "modal_record_offer_dialog3_btn1_txt", "modal_record_offer_dialog3_btn2_txt");
                    break;
                // Every key in this group is played by a button of dialog 2 or 3, each of which
                // also calls OnOfferFinished.
                case "record_offer_dialog2_narration2":
                case "record_offer_dialog2_narration3":
                case "record_offer_dialog3_narration2":
                case "record_offer_dialog3_narration3":
                    // These are the narrations that end the offer. Time and the step timer resume
                    // only after they finish, so the timer counts after the player has chosen.
                    trigger.Timer.Resume();
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    // Null removes the speed constraint set during the dialogs.
                    Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
                    break;
            }
        }

        public override void OnActivate() {
            base.OnActivate();
            // Immediately plays this line at once; its stop event drives the whole chain of
            // dialogs.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog1_narration1").Immediately());
            // The timer is reset to a three-second wait and then paused until the offer ends.
            trigger.ResetTimer();
            trigger.AdjustTimer(TimeSpan.FromSeconds(3), TimeSpan.Zero);
            trigger.PauseTimer();
        }

        /// <summary>
        /// The arguments are stored before the switch, so the saved state always holds the last
        /// dialog requested, even for a number with no layout such as 0.
        /// </summary>
        private void ShowDialog(int dialogNum, string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_record_offer_title") {
            this.dialogNum = dialogNum;
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;
            switch (dialogNum) {
                // Example: pressing the first slot plays the dialog 3 opening narration; when it
                // stops, OnNarrationStopped calls ShowDialog(3, ...) with the dialog 3 keys.
                case 1:
                    // Dialog 1 adds the second button first, so it sits in the first slot. The
                    // second button leads to dialog 3, the first to dialog 2.
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton2Text, () => {
                                Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog3_narration1").Immediately());
                            }
                        )
                        .WithButton(TutorialTableReference, dialogButton1Text, () => {
                                Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog2_narration1").Immediately());
                            }
                        )
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;
                // Dialogs 2 and 3 both end the offer: the first button pays the reward and counts
                // as helping, the second declines without payment.
                case 2:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () => {
                                Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog2_narration2").Immediately());
                                // In dialog 2 the narration starts before the reward is paid;
                                // dialog 3 pays first.
                                GiveRewardToPlayer();
                                // Time and the timer stay paused here; they resume only when the
                                // narration started above stops.
                                OnOfferFinished(hasHelpedMilos: true);
                            }
                        )
                        .WithButton(TutorialTableReference, dialogButton2Text, () => {
                                Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog2_narration3").Immediately());
                                // Declining still ends the offer, so a reload after this point no
                                // longer restores the blackout or a dialog.
                                OnOfferFinished(hasHelpedMilos: false);
                            }
                        )
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;
                case 3:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () => {
                                // Here the reward is paid before the narration starts, the reverse
                                // of dialog 2.
                                GiveRewardToPlayer();
                                Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog3_narration2").Immediately());
                                OnOfferFinished(hasHelpedMilos: true);
                            }
                        )
                        .WithButton(TutorialTableReference, dialogButton2Text, () => {
                                Ctx.Deps.NarrationController.Play(new NarrationDefinition("record_offer_dialog3_narration3").Immediately());
                                OnOfferFinished(hasHelpedMilos: false);
                            }
                        )
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;
            }
        }

        private void GiveRewardToPlayer() {
            // The amount is used both for the wallet and as the argument of the notification text.
            var milosContribution = 45000;
            
            // The wallet is credited before any notification text is built.
            Ctx.Deps.GameControllers.Wallet.Plus(milosContribution);
            
            var headerCaption = new LocalizedString {
                    TableReference = "Tutorials",
                    TableEntryReference = "reward_from_milosh_notification_title"
                }
                .GetLocalizedString();

            // The entry is formatted with the amount, so 45000 is filled into its argument; the
            // title above takes no argument.
            var descriptionCaption = new LocalizedString {
                    TableReference = "Tutorials",
                    TableEntryReference = "reward_notification_text"
                }
                .GetLocalizedString(milosContribution);
            
            var data = new Hud.InGame.PanelControllers.InfoPanelsController.NotificationData(
                headerCaption,
                descriptionCaption
            );
            
            // The notification appears in the right-side info panel location.
            Ctx.Deps.InfoPanelsController.ShowInfoPanel(new NotificationInfoPanelModel(Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Right, data));
        }
        
        /// <summary>
        /// Traced cases: helping unlocks StoryGoldDigger and sets both campaign flags true;
        /// declining with HasPlayerHelpedMilos false unlocks StoryLoyal; declining after an earlier
        /// help unlocks nothing and sets only the record flag to false.
        /// </summary>
        private void OnOfferFinished(bool hasHelpedMilos) {
            hasOfferFinished = true;
            this.hasHelpedMilos = hasHelpedMilos;
            // The cast expects the current level script to be a CampaignScript; any other type
            // throws InvalidCastException.
            var level = (CampaignScript)Ctx.Deps.LevelController.CurrentLevel.LevelScript;
            if (hasHelpedMilos) {
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryGoldDigger);
                level.HasPlayerHelpedMilos = true;
            }
            else if(level.HasPlayerHelpedMilos == false) {
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryLoyal);                
            }
            // This always overwrites the record flag, while HasPlayerHelpedMilos is only ever set
            // to true here.
            level.HasPlayerGivenMilosPersonalRecords = hasHelpedMilos;
        }

        /// <summary>
        /// This check runs on every fixed update for as long as the step is active.
        /// </summary>
        public override void OnFixedUpdateCall() {
            base.OnFixedUpdateCall();

            // The closing narration runs once, only after the offer has ended and the resumed
            // timer has finished waiting.
            if (!trigger.Timer.FinishedWaitingTime || hasJozicReturned || !hasOfferFinished) { return; }

            // The flag is set before the narration starts, so the next tick returns early.
            hasJozicReturned = true;

            // The half-second fade lifts the blackout shown for the whole offer.
            Ctx.Deps.OverlayController.HideBlackoutOverlay(fadeTime: .5f);
            // hasHelpedMilos is the value stored by the last OnOfferFinished call, or restored
            // from the save.
            var joziNarrationDefinition = hasHelpedMilos
                ? new NarrationDefinition("record_offer_accepted_narration").Immediately()
                : new NarrationDefinition("record_offer_rejected_narration").Immediately();

            RunNarration(joziNarrationDefinition);
        }

        public override void OnFinish() {
            base.OnFinish();    
            // S7P2 is registered as the next step only when this step finishes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS7P2Chapter());
        }
        
        public override void OnDestroy() {
            base.OnDestroy();
            // Detaching the handlers here stops a destroyed step from reacting to later
            // narrations.
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        #region Saving-Loading logic

        /// <summary>
        /// The snapshot holds the current dialog, flags and trigger, enough for Load to resume
        /// mid-offer.
        /// </summary>
        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS7P1ChapterState(this);
        }

        [Serializable]
        public class StoryS7P1ChapterState : TriggerBasedChapterState {
            /// <summary>
            /// Each saved field mirrors a chapter field of the same name and is copied both ways.
            /// </summary>
            private int dialogNum;
            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;
            private bool hasOfferFinished;
            private bool hasHelpedMilos;
            private bool hasJozicReturned;

            // serialization
            private StoryS7P1ChapterState() : base() { }

            public StoryS7P1ChapterState(StoryS7P1Chapter item) : base(item) {
                dialogNum = item.dialogNum;
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                hasOfferFinished = item.hasOfferFinished;
                hasHelpedMilos = item.hasHelpedMilos;
                hasJozicReturned = item.hasJozicReturned;
                // The cast assumes the trigger is the TimerTrigger set in the public constructor.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger) item.trigger);
            }

            public override Chapter Load() {
                // The private constructor sets no trigger; the fields are restored by the
                // initializer before LoadBase runs, so AfterActivationOrLoadAsActive later sees
                // the saved dialog and flags.
                var chapter = new StoryS7P1Chapter() {
                    dialogNum = dialogNum,
                    dialogDescriptionKey = dialogDescriptionKey,
                    dialogButton1Text = dialogButton1Text,
                    dialogButton2Text = dialogButton2Text,
                    hasHelpedMilos = hasHelpedMilos,
                    hasJozicReturned = hasJozicReturned,
                    hasOfferFinished = hasOfferFinished
                };
                LoadBase(chapter);
                return chapter;
            }
        }
        #endregion
    }
}
