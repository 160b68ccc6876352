/*
 * Choice chapter built around a two-button modal. Activation plays
 * jozic_milos_dialog_c2_narration1. When that voiceover stops, ShowDialog builds a non-closeable
 * modal from tutorial table keys. Each button plays its own narrations, unlocks a different
 * achievement, ramps the music intensity and sets hasOfferFinished. The dialog keys are kept in
 * fields for the save state, so after a load the dialog is shown again if it had appeared but no
 * button was pressed. Any narration start hides every GenericModal found, and finishing registers
 * StoryS8P1Chapter.
 */
using System;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Narrations;
using Game.Story;
using Game.Story.Triggers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace Game.Story.Tutorial.EventBasedChapters
{
    public class StoryS7P10Chapter : NarrativeChapter
    {
        /// <summary>
        /// This stays null until ShowDialog first runs. AfterActivationOrLoadAsActive reads null as
        /// no dialog shown yet.
        /// </summary>
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;
        /// <summary>
        /// Either button sets this flag. Once it is true, the dialog is not shown again on load.
        /// </summary>
        private bool hasOfferFinished;

        public override bool ShouldActivate => true;
        public override int LevelOfPriority => 0;
        
        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;
            
            // Suppose the game is saved after narration1 stopped but before a choice: the key is
            // non-null and the flag is false, so the dialog is rebuilt from the saved keys. If it
            // is saved before narration1 stopped, the key is null and nothing is shown.
            if (!hasOfferFinished && dialogDescriptionKey != null) {
                ShowDialog(dialogDescriptionKey, dialogButton1Text, dialogButton2Text);
            }
        }            

        private void OnNarrationStarted(Narration narration) {
            // This hides every GenericModal found, not only this chapter's dialog, whenever any
            // narration starts.
            UnityEngine.Object.FindObjectsOfType<Hud.Modals.GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration) {
            // Only the end of the first narration opens the dialog. The narrations started from
            // the buttons do not match this name.
            if(narration.Voiceover == "jozic_milos_dialog_c2_narration1") {
                ShowDialog("modal_jozic_milos_dialog2_c1_desc", "modal_jozic_milos_dialog_c2_btn1_txt", "modal_jozic_milos_dialog2_c1_btn2_txt");
            }
        }

        public override void OnActivate() {
            base.OnActivate();
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog_c2_narration1").Immediately());
        }

        /// <summary>
        /// The title key is not stored. A dialog rebuilt after loading therefore always uses this
        /// default title.
        /// </summary>
        private void ShowDialog(string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_jozic_milos_c1_title") {
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;
            
           ModalDialogUiController.CreateStatic()
            .WithTitle(TutorialTableReference, dialogTitleKey)
            .WithText(TutorialTableReference, dialogDescriptionKey)
            .WithButton(TutorialTableReference, dialogButton1Text, () => {
                    // Button one plays an immediate narration through Play, then queues the
                    // chapter's own narration through RunNarration, then unlocks StoryManOfHonor.
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration3").Immediately());
                    RunNarration(new NarrationDefinition("jozic_milos_dialog_c2_narration3"));
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryManOfHonor);
                    // Intensity moves from its current value to 5 over 16 seconds. Unlike the S6
                    // and S7P2 chapters, it is not first reset to 0.1.
                    DOTween.To(
                        () => Ctx.Deps.MusicController.Intensity,
                        value => Ctx.Deps.MusicController.SetIntensityOverride(value),
                        5f,
                        16f
                    ).Play();
                    // Marks that a choice was made, so a later load does not show the dialog
                    // again.
                    hasOfferFinished = true;
                }
            )
            .WithButton(TutorialTableReference, dialogButton2Text, () => {
                    // Button two does the same as button one, but with different narrations and
                    // the StoryBetrayer achievement.
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("jozic_milos_dialog2_c1_narration4").Immediately());
                    RunNarration(new NarrationDefinition("jozic_milos_dialog2_c1_narration6"));
                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBetrayer);
                    DOTween.To(
                        () => Ctx.Deps.MusicController.Intensity,
                        value => Ctx.Deps.MusicController.SetIntensityOverride(value),
                        5f,
                        16f
                    ).Play();
                    hasOfferFinished = true;
                }
            )
            .IsCloseable(false)
            .HidesOtherUIForFocus(true)
            .Show();
        }

        public override void OnFinish() {
            base.OnFinish();    
            // StoryS8P1Chapter gets a Timer built from zero and five minutes.
            Ctx.Deps.StoryController.RegisterChapter(new StoryS8P1Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        #region Saving-Loading logic

        public override Chapter.SavedChapterState GetSavedState() {
            return new StoryS7P10ChapterState(this);
        }

        [Serializable]
        public class StoryS7P10ChapterState : SavedNarrativeChapterState {
            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;
            private bool hasOfferFinished;

            // serialization
            private StoryS7P10ChapterState() : base() { }

            public StoryS7P10ChapterState(StoryS7P10Chapter item) : base(item) {
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                hasOfferFinished = item.hasOfferFinished;
            }

            public override Chapter Load() {
                // The fields are set in the object initializer, before LoadBase runs on the
                // chapter.
                var chapter = new StoryS7P10Chapter() {
                    dialogDescriptionKey = dialogDescriptionKey,
                    dialogButton1Text = dialogButton1Text,
                    dialogButton2Text = dialogButton2Text,
                    hasOfferFinished = hasOfferFinished
                };
                LoadBase(chapter);
                return chapter;
            }
        }

        #endregion
    }
}
