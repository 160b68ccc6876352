/*
 * Runs a short branching singing dialog on a TimerTrigger. OnActivate plays the first narration,
 * and each stop of a matching narration opens a modal that cannot be closed. Its buttons either
 * start the next narration or, in dialogs 2 and 3, close the chain through RunNarration and set
 * hasChapterFinished. Any narration start hides every open GenericModal, so modals appear only
 * between narrations. Each ShowDialog call stores its dialog number and keys, so a saved state can
 * rebuild the same modal on load. Handlers are attached on activation or load, removed in
 * OnDestroy, and finishing queues StoryS5P1Chapter.
 */
using System;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game.Story.Tutorial.EventBasedChapters
{
    /// <summary>
    /// Singing dialog chapter. Narration ends open the next modal, and the chosen buttons unlock
    /// achievements.
    /// </summary>
    public class StoryS4P4Chapter : TriggerBasedChapter<object>
    {
        /// <summary>
        /// The last ShowDialog arguments. A value of 0 means no dialog has been shown yet. The
        /// title key is not kept, so a rebuilt modal uses the default title.
        /// </summary>
        private int dialogNum;
        private string dialogDescriptionKey;
        private string dialogButton1Text;
        private string dialogButton2Text;
        /// <summary>
        /// Set by every final answer. Until then the stored dialog is reopened after activation or
        /// load.
        /// </summary>
        private bool hasChapterFinished = false;

        protected override bool DelayedActivationAllowed => false;
        public override int LevelOfPriority => 0;

        /// <summary>
        /// Wraps the timer in a TimerTrigger. GetSavedState later casts the trigger back to
        /// TimerTrigger, so it must stay that type.
        /// </summary>
        public StoryS4P4Chapter(Timer timer)
        {
            SetTrigger(new TimerTrigger(timer));
        }

        /// <summary>
        /// Called by StoryS4P4ChapterState.Load, which sets up the trigger through LoadBase instead
        /// of SetTrigger.
        /// </summary>
        private StoryS4P4Chapter()
        {
        }

        /// <summary>
        /// Accepts every context, so no extra condition is checked here beyond the trigger.
        /// </summary>
        protected override bool OnTrigger(object context)
        {
            return true;
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted += OnNarrationStarted;

            // On first activation dialogNum is 0, so nothing shows until sing_dialog1_narration1
            // stops.
            if (!hasChapterFinished)
                ShowDialog(dialogNum, dialogDescriptionKey, dialogButton1Text, dialogButton2Text);
        }

        private void OnNarrationStarted(Narration narration)
        {
            // Hides every open GenericModal when any narration starts.
            UnityEngine.Object.FindObjectsOfType<GenericModal>().ForEach(modal => modal.Hide());
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Dialogs 2 and 3 end through RunNarration, and their closing narrations match no case
            // here.
            switch (narration.Voiceover)
            {
                // Maps each opening narration to its dialog number. Dialog 1's buttons start the
                // narrations for dialogs 2 and 3, so both routes reach one of these cases.
                case "sing_dialog1_narration1":
                    ShowDialog(1, "modal_sing_dialog1_desc", "modal_sing_dialog1_btn1_txt", "modal_sing_dialog1_btn2_txt");
                    break;
                case "sing_dialog2_narration1":
                    ShowDialog(2, "modal_sing_dialog2_desc", "modal_sing_dialog2_btn1_txt", "modal_sing_dialog2_btn2_txt");
                    break;
                case "sing_dialog3_narration1":
                    ShowDialog(3, "modal_sing_dialog3_desc", "modal_sing_dialog3_btn1_txt", "modal_sing_dialog3_btn2_txt");
                    break;
            }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            
            // Played through the controller, not RunNarration. The dialog chain continues from
            // OnNarrationStopped.
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("sing_dialog1_narration1").Immediately());
        }

        /// <summary>
        /// The fields are written before the switch, so even a call with dialogNum 0 overwrites the
        /// stored state. Example: dialog 1's first button plays sing_dialog2_narration1, and when
        /// it stops OnNarrationStopped calls ShowDialog(2, ...), which stores 2 and builds the
        /// second modal.
        /// </summary>
        private void ShowDialog(int dialogNum, string dialogDescriptionKey, string dialogButton1Text, string dialogButton2Text, string dialogTitleKey = "modal_sing_title")
        {
            this.dialogNum = dialogNum;
            this.dialogDescriptionKey = dialogDescriptionKey;
            this.dialogButton1Text = dialogButton1Text;
            this.dialogButton2Text = dialogButton2Text;

            switch (dialogNum)
            {
                case 1:
                    // Neither button of dialog 1 sets hasChapterFinished. A save taken here
                    // reopens dialog 1 after load.
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () => Ctx.Deps.NarrationController.Play(new NarrationDefinition("sing_dialog2_narration1").Immediately()))
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            Ctx.Deps.NarrationController.Play(new NarrationDefinition("sing_dialog3_narration1").Immediately());
                            // This path unlocks StoryBoringPerson before dialog 3 is even
                            // answered.
                            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBoringPerson);
                        })
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;

                case 2:
                    // Both answers of dialog 2 finish the chapter, and each unlocks a different
                    // achievement: StorySinger for the first button, StoryBoringPerson for the
                    // second.
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton1Text, () =>
                        {
                            RunNarration(new NarrationDefinition("sing_dialog2_narration2").Immediately());
                            hasChapterFinished = true;
                            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StorySinger);
                        })
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            RunNarration(new NarrationDefinition("sing_dialog2_narration3").Immediately());
                            hasChapterFinished = true;
                            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryBoringPerson);
                        })
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;
                case 3:
                    // The button keys are added in reverse order here. The button labelled by
                    // dialogButton2Text comes first, and the one labelled by dialogButton1Text
                    // comes second.
                    ModalDialogUiController.CreateStatic()
                        .WithTitle(TutorialTableReference, dialogTitleKey)
                        .WithText(TutorialTableReference, dialogDescriptionKey)
                        .WithButton(TutorialTableReference, dialogButton2Text, () =>
                        {
                            // This answer finishes the chapter without unlocking an achievement.
                            RunNarration(new NarrationDefinition("sing_dialog3_narration3").Immediately());
                            hasChapterFinished = true;
                        })
                        .WithButton(TutorialTableReference, dialogButton1Text, () =>
                        {
                            // The answer under dialogButton1Text is the only route to
                            // StoryRiddlesSolver.
                            RunNarration(new NarrationDefinition("sing_dialog3_narration2").Immediately());
                            hasChapterFinished = true;
                            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryRiddlesSolver);
                        })
                        .IsCloseable(false)
                        .HidesOtherUIForFocus(true)
                        .Show();
                    break;
            }
        }

        /// <summary>
        /// Queues the next chapter on a new Timer built from zero and five minutes.
        /// </summary>
        public override void OnFinish()
        {
            base.OnFinish();

            Ctx.Deps.StoryController.RegisterChapter(new StoryS5P1Chapter(new Timer(TimeSpan.Zero, TimeSpan.FromMinutes(5))));
        }

        /// <summary>
        /// Removes the handlers added in AfterActivationOrLoadAsActive, so a destroyed chapter no
        /// longer reacts to narration events.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.NarrationStarted -= OnNarrationStarted;
        }

        /// <summary>
        /// Captures the dialog fields, the finish flag and the trigger state for saving.
        /// </summary>
        public override SavedChapterState GetSavedState()
        {
            return new StoryS4P4ChapterState(this);
        }

        [Serializable]
        public class StoryS4P4ChapterState : TriggerBasedChapterState
        {
            /// <summary>
            /// These fields mirror the chapter's fields and are copied back one to one in Load.
            /// </summary>
            private int dialogNum;
            private string dialogDescriptionKey;
            private string dialogButton1Text;
            private string dialogButton2Text;
            private bool hasSingFinished;

            private StoryS4P4ChapterState()
            {
            }

            public StoryS4P4ChapterState(StoryS4P4Chapter item) : base(item)
            {
                dialogNum = item.dialogNum;
                dialogDescriptionKey = item.dialogDescriptionKey;
                dialogButton1Text = item.dialogButton1Text;
                dialogButton2Text = item.dialogButton2Text;
                // Saved under the name hasSingFinished but restored into hasChapterFinished.
                hasSingFinished = item.hasChapterFinished;
                // The cast requires a TimerTrigger.
                trigger = new TimerTrigger.TimerTriggerState((TimerTrigger)item.trigger);
            }

            /// <summary>
            /// Builds the chapter with the private constructor, copies the fields, and then lets
            /// LoadBase restore the base state. The restored values decide what
            /// AfterActivationOrLoadAsActive reopens. For example, hasSingFinished false with
            /// dialogNum 3 shows dialog 3 again, while true shows nothing.
            /// </summary>
            public override Chapter Load()
            {
                StoryS4P4Chapter chapter = new StoryS4P4Chapter();

                chapter.dialogNum = dialogNum;
                chapter.dialogDescriptionKey = dialogDescriptionKey;
                chapter.dialogButton1Text = dialogButton1Text;
                chapter.dialogButton2Text = dialogButton2Text;
                chapter.hasChapterFinished = hasSingFinished;
                LoadBase(chapter);

                return chapter;
            }
        }
    }
}
