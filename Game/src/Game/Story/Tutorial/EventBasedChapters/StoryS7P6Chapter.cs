/*
 * Runs an exchange in two rounds of modal choices, driven by narration events. Activation plays
 * the opening narration, and AfterActivationOrLoadAsActive hooks the narration events. When
 * certain voiceovers stop, OnNarrationStopped either shows a dialog or chains the next narration.
 * Both first-round buttons lead to the same narration and then to dialog 2, whose two buttons each
 * play a closing line, queue a final narration, mark the offer finished and unlock a different
 * achievement. ShowDialog records the open dialog in fields that the saved state copies, so a
 * reload shows that dialog again.
 */
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Narrations;
using UnityEngine;

namespace Game.Story.Tutorial.EventBasedChapters {
    public class StoryS7P6Chapter : NarrativeChapter {
        public override bool ShouldActivate => true;

        public override int LevelOfPriority => 0;

        /// <summary>
        /// The dialog last shown. It stays 0 until the first dialog appears, then becomes 1 or 2;
        /// only 1 and 2 produce a modal.
        /// </summary>
        private int dialogNum;
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;
        /// <summary>
        /// Becomes true once either second-round button is pressed; from then on, reactivation or
        /// reload no longer reopens a dialog.
        /// </summary>
        private bool hasOfferFinished;

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();

            // The handlers are subscribed here and removed in OnDestroy.
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
            // On a fresh activation dialogNum is 0 and the keys are null, so ShowDialog only
            // stores them, matches no case and shows nothing. After a reload with dialogNum 2 and
            // no choice made, dialog 2 reopens.
            if (!hasOfferFinished) {
                ShowDialog(dialogNum, dialogDescriptionKey, dialogButton1Text, dialogButton2Text);
            }
        }

        private void OnNarrationStarted(Narration narration) {
            // Any narration start hides every GenericModal in the scene, so a dialog never stays
            // up over speech; OnNarrationStopped shows the next dialog when the right narration
            // ends.
            Object.FindObjectsOfType<Game.Hud.Modals.GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration) {
            // Only these four voiceovers are acted on; a narration with any other voiceover is
            // ignored.
            switch (narration.Voiceover) {
            case "jozic_milos_dialog1_c1_narration1":
                ShowDialog(1, "modal_jozic_milos_dialog1_c1_desc",
                    "modal_jozic_milos_dialog1_c1_btn1_txt",
                    "modal_jozic_milos_dialog1_c1_btn2_txt");
                break;
            // Both first-round choices converge here: whichever button was pressed, narration2
            // follows, and after it dialog 2.
            case "jozic_milos_dialog2_c1_narration1":
            case "jozic_milos_dialog3_c1_narration1":
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration2").Immediately());
                break;
            case "jozic_milos_dialog2_c1_narration2":
                ShowDialog(2, "modal_jozic_milos_dialog2_c1_desc",
                    "modal_jozic_milos_dialog2_c1_btn1_txt",
                    "modal_jozic_milos_dialog2_c1_btn2_txt");
                break;
            }
        }

        public override void OnActivate() {
            base.OnActivate();
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog1_c1_narration1").Immediately());
        }

        private void ShowDialog(int dialogNum, string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_jozic_milos_c1_title") {
            // The arguments are stored before the switch so that a later GetSavedState captures
            // the dialog currently on screen. dialogTitleKey is not stored, so a reshown dialog
            // always uses the default title.
            this.dialogNum = dialogNum;
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;

            switch (dialogNum) {
            case 1:
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, dialogTitleKey)
                    .WithText(TutorialTableReference, dialogDescriptionKey)
                    .WithButton(TutorialTableReference, dialogButton1Text, () => {
                        Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration1").Immediately());
                    })
                    .WithButton(TutorialTableReference, dialogButton2Text, () => {
                        Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog3_c1_narration1").Immediately());
                    })
                    .IsCloseable(false)
                    .HidesOtherUIForFocus(true)
                    .Show();
                break;
            case 2:
                ModalDialogUiController.CreateStatic()
                    .WithTitle(TutorialTableReference, dialogTitleKey)
                    .WithText(TutorialTableReference, dialogDescriptionKey)
                    .WithButton(TutorialTableReference, dialogButton1Text, () => {
                        Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration3").Immediately());
                        // The closing line plays at once through the controller; the final
                        // narration goes through the chapter's RunNarration without Immediately.
                        RunNarration(new NarrationDefinition("jozic_milos_dialog2_c1_narration5"));
                        hasOfferFinished = true;
                        // Button 1 unlocks StoryManOfHonor and button 2 unlocks StoryBetrayer;
                        // apart from this, the two buttons differ only in the narrations they
                        // play.
                        Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryManOfHonor);
                    })
                    .WithButton(TutorialTableReference, dialogButton2Text, () => {
                        Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration4").Immediately());
                        RunNarration(new NarrationDefinition("jozic_milos_dialog2_c1_narration6"));
                        hasOfferFinished = true;
                        Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBetrayer);
                    })
                    .IsCloseable(false)
                    .HidesOtherUIForFocus(true)
                    .Show();
                break;
            }
        }

        public override void OnFinish() {
            base.OnFinish();
            // Hands the story to StoryS8P1Chapter with a Timer built from TimeSpan.Zero and five
            // minutes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P1Chapter(new Timer(System.TimeSpan.Zero, System.TimeSpan.FromMinutes(5))));
        }

        public override void OnDestroy() {
            base.OnDestroy();

            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        public override SavedChapterState GetSavedState() => new StoryS7P6ChapterState(this);

        [System.Serializable]
        public new class StoryS7P6ChapterState : SavedNarrativeChapterState {
            private int dialogNum;
            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;
            private bool hasOfferFinished;

            private StoryS7P6ChapterState() { }

            public StoryS7P6ChapterState(StoryS7P6Chapter item) : base(item) {
                dialogNum = item.dialogNum;
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                hasOfferFinished = item.hasOfferFinished;
            }

            public override Chapter Load() {
                // Copies the five saved fields into a new chapter before LoadBase. With
                // hasOfferFinished false and dialogNum 1 or 2, the matching dialog reopens when
                // the chapter becomes active again.
                StoryS7P6Chapter chapter = new StoryS7P6Chapter {
                dialogNum = dialogNum,
                dialogDescriptionKey = dialogDescriptionKey,
                dialogButton1Text = dialogButton1Text,
                dialogButton2Text = dialogButton2Text,
                hasOfferFinished = hasOfferFinished,
                };
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
