/*
 * Runs a branching offer conversation as a chain of modal dialogs and narrations, then plays an
 * outcome narration once a timer runs out. Activation plays the first narration and pauses the
 * timer. Each time a known narration stops, OnNarrationStopped opens the next dialog, and the
 * dialog buttons play further narrations, so control passes back and forth between narration
 * events and button callbacks. When a final choice sets hasOfferFinished and its closing narration
 * stops, the timer resumes and OnFixedUpdateCall runs the outcome. The dialog arguments and flags
 * are copied into the nested state class so a reload can reopen the last dialog.
 */
using System;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Story.Triggers;
using static Game.Level.Campaign;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS3P2Chapter : TriggerBasedChapter<object>
    {
        /// <summary>
        /// These hold the arguments of the last dialog ShowDialog opened, and they are saved with
        /// the chapter. dialogNum stays 0 until a dialog is shown, and ShowDialog has no case for
        /// 0.
        /// </summary>
        private int dialogNum;
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;
        /// <summary>
        /// Only the final buttons of dialogs 2 and 3 set this. While it is false, a load reopens
        /// the dialog and OnFixedUpdateCall holds back the outcome.
        /// </summary>
        private bool hasOfferFinished = false;
        /// <summary>
        /// True only after the first button of dialog 2. It chooses the outcome in
        /// OnFixedUpdateCall and is written to the campaign script in OnDestroy.
        /// </summary>
        private bool hasHelpedMilos = false;
        /// <summary>
        /// Makes the outcome in OnFixedUpdateCall run once, including after a save and load.
        /// </summary>
        private bool hasJozicReturned = false;

        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;

        /// <summary>
        /// Every firing of the timer trigger activates the chapter; the context is not checked.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        public StoryS3P2Chapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        /// <summary>
        /// Only Load in the nested state uses this constructor, and it sets no trigger.
        /// </summary>
        private StoryS3P2Chapter()
        {
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            // OnDestroy removes both handlers again. Without them no dialog would follow a
            // narration and the paused timer would never resume.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;

            // While no dialog has been shown, dialogNum is 0 and nothing opens. After a load with
            // an unfinished offer, this reopens the last saved dialog with its saved keys.
            if (!hasOfferFinished)
                ShowDialog(dialogNum, dialogDescriptionKey, dialogButton1Text, dialogButton2Text, "modal_offer_title");
        }

        private void OnNarrationStarted(Narration narration)
        {
            // Hides every GenericModal in the scene whenever any narration starts, so no dialog
            // stays on screen over a narration. The next dialog opens when that narration stops.
            UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Narration1 of offer_dialog1, offer_dialog2 and offer_dialog3 opens dialog 1, 2 and
            // 3. The two closing lines of a final choice resume the timer, and every other
            // narration is ignored.
            switch (narration.Voiceover)
            {
                case "offer_dialog1_narration1":
                    ShowDialog(1, "modal_offer_dialog1_desc", "modal_offer_dialog1_btn1_txt", "modal_offer_dialog1_btn2_txt", "modal_offer_title");
                    break;
                case "offer_dialog2_narration1":
                    ShowDialog(2, "modal_offer_dialog2_desc", "modal_offer_dialog2_btn1_txt", "modal_offer_dialog2_btn2_txt", "modal_offer_title");
                    break;
                case "offer_dialog3_narration1":
                    ShowDialog(3, "modal_offer_dialog3_desc", "modal_offer_dialog3_btn1_txt", "modal_offer_dialog3_btn2_txt", "modal_offer_title");
                    break;
                case "offer_dialog4_narration1":
                case "offer_dialog2_narration2":
                    // The wait checked in OnFixedUpdateCall starts only after the closing
                    // narration has ended.
                    trigger.Timer.Resume(); 
                    break;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();

            // When this narration stops, dialog 1 opens.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog1_narration1").Immediately());

            // The timer is reset, adjusted with five minutes and zero, and then paused, so no time
            // counts down during the conversation.
            trigger.ResetTimer();
            trigger.AdjustTimer(TimeSpan.FromMinutes(5), TimeSpan.Zero);
            trigger.PauseTimer();
        }

        /// <summary>
        /// Records its arguments for saving, then builds a modal that cannot be closed and hides
        /// other UI, with texts taken from TutorialTableReference. Buttons only play narrations or
        /// set flags; OnNarrationStopped opens the next dialog. Example: button 2 of dialog 1 plays
        /// offer_dialog3_narration1, and when it stops dialog 3 opens, whose button 1 leads back to
        /// dialog 2. Any dialogNum other than 1, 2 or 3 shows nothing.
        /// </summary>
        private void ShowDialog(int dialogNum, string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_offer_title")
        {
            this.dialogNum = dialogNum;
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;

            switch (dialogNum)
            {
                case 1:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () => Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration1").Immediately()))
                        .WithButton(TutorialTableReference, dialogButton2Text, () => Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog3_narration1").Immediately()))
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;

                case 2:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog4_narration1").Immediately());
                            // Accepting pays 30000 now, with rewardFromJozic false, so the
                            // notification uses the reward_from_milosh title.
                            GiveRewardToPlayer(30000, false);
                            hasOfferFinished = true;
                            hasHelpedMilos = true;
                            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryGoldDigger);
                        })
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration2").Immediately());
                            // Refusing pays nothing now. hasHelpedMilos false makes
                            // OnFixedUpdateCall pay 60000 later.
                            hasOfferFinished = true;
                            hasHelpedMilos = false;
                        })
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;

                case 3:
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () => Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration1").Immediately()))
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            // This has the same refusal outcome as button 2 of dialog 2.
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("offer_dialog2_narration2").Immediately());
                            hasOfferFinished = true;
                            hasHelpedMilos = false;
                        })
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;
            }
        }

        public override void OnFixedUpdateCall()
        {
            base.OnFixedUpdateCall();

            // Continues only when the resumed timer has finished, the offer is decided, and the
            // outcome has not run yet.
            if (!trigger.Timer.FinishedWaitingTime || hasJozicReturned || !hasOfferFinished)
                return;

            // Set before the narration, so later fixed updates return at the check above.
            hasJozicReturned = true;

            // Example: accepting paid 30000 earlier and only plays the accepted narration here,
            // while refusing pays 60000 here.
            if (hasHelpedMilos)
                RunNarration(new NarrationDefinition("jozic_back_accepted_miso_offer").Immediately());
            else
            {
                RunNarration(new NarrationDefinition("jozic_back_refused_miso_offer").Immediately());
                GiveRewardToPlayer(60000, true);
            }
        }

        /// <summary>
        /// Credits the wallet before showing the notification. rewardFromJozic picks the title
        /// entry, and the body entry is formatted with moneyAmount, for example 60000.
        /// </summary>
        private void GiveRewardToPlayer(int moneyAmount, bool rewardFromJozic)
        {
            Ctx.Deps.GameControllers.Wallet.Plus(moneyAmount);

            var reward1LocalizedTitle = new LocalizedString()
            {
                TableReference = "Tutorials",
                TableEntryReference = rewardFromJozic ? "reward_from_jozic_notification_title" : "reward_from_milosh_notification_title"
            };

            var reward2LocalizedBody = new LocalizedString
            {
                TableReference = "Tutorials",
                TableEntryReference = "reward_notification_text"
            };

            // GetLocalizedString returns plain strings, so the panel shows text in the locale
            // active at this call.
            var notificationData = new Hud.InGame.PanelControllers.InfoPanelsController.NotificationData(reward1LocalizedTitle.GetLocalizedString(),
                reward2LocalizedBody.GetLocalizedString(moneyAmount), null);
            Ctx.Deps.InfoPanelsController.ShowInfoPanel(new Hud.InGame.InfoPanel.Variants.NotificationInfoPanelModel(Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Right,
                notificationData));
        }

        public override void OnFinish()
        {
            base.OnFinish();

            // The next chapter gets a new Timer built from zero and five minutes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS4P1Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;

            // The explicit cast throws InvalidCastException if the current level script is not a
            // CampaignScript. If no choice was made, false is written.
            CampaignScript script = (CampaignScript)Ctx.Deps.LevelController.CurrentLevel.LevelScript;
            script.HasPlayerHelpedMilos = hasHelpedMilos;
        }

        public override SavedChapterState GetSavedState()
        {
            return new StoryS3P2ChapterState(this);
        }

        /// <summary>
        /// A serializable copy of the chapter's dialog arguments, its flags and its timer trigger
        /// state.
        /// </summary>
        [Serializable]
        public class StoryS3P2ChapterState : TriggerBasedChapterState
        {
            private int dialogNum;
            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;
            private bool hasOfferFinished;
            private bool hasHelpedMilos;
            private bool hasJozicReturned;

            private StoryS3P2ChapterState()
            {
            }

            public StoryS3P2ChapterState(StoryS3P2Chapter item) : base(item)
            {
                dialogNum = item.dialogNum;
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                hasOfferFinished = item.hasOfferFinished;
                hasHelpedMilos = item.hasHelpedMilos;
                hasJozicReturned = item.hasJozicReturned;
                // The cast throws InvalidCastException if the trigger is not a TimerTrigger.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            public override Chapter Load()
            {
                // The parameterless constructor sets no trigger. The saved fields are filled in
                // before LoadBase runs.
                StoryS3P2Chapter chapter = new StoryS3P2Chapter();

                chapter.dialogNum = dialogNum;
                chapter.dialogDescriptionKey = dialogDescriptionKey;
                chapter.dialogButton1Text = dialogButton1Text;
                chapter.dialogButton2Text = dialogButton2Text;
                chapter.hasHelpedMilos = hasHelpedMilos;
                chapter.hasJozicReturned = hasJozicReturned;
                chapter.hasOfferFinished = hasOfferFinished;
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
