/*
 * Opens the game: OnActivate starts music, the office illustration and a delayed tween that raises
 * music intensity. AfterActivationOrLoadAsActive stops time and subscribes to narration and
 * subtask events, which OnDestroy removes. When "hello1" stops, "hello3" plays. When "hello3"
 * stops, the interface introduction task is added as lastTask and an achievement unlocks.
 * Finishing marks the player as no longer a first-time player. The state class saves only the
 * semaphore, by node name.
 */
using System;
using DG.Tweening;
using Game.Achievements;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using Game.Tasks.SubTasks;

namespace Game.Story.Tutorial
{
    public class IntroductionChapter : Chapter
    {
        private Narration narration;
        private Semaphore semaphore;

        public IntroductionChapter(Semaphore semaphore) : base()
        {
            this.semaphore = semaphore;
        }

        public override bool ShouldActivate => true;

        /// <summary>
        /// Adds to the base condition a wait on the narration field, which counts as done when it
        /// is null.
        /// </summary>
        public override bool IsFinished()
        {
            return base.IsFinished() && (narration == null || narration.Finished);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            // Time is halted and the speed constraint is set to 0; FirstTrainChapter later sets it
            // back to null.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
            Ctx.Deps.EventManager.NarrationStopped += NarrationIntroStopped;
            Ctx.Deps.EventManager.SubTaskFulfilled += SubtaskFulfilled;
        }

        private void SubtaskFulfilled(SubTask task)
        {
            // Each fulfilled subtask raises the intensity by 0.2 over layer 1's current value. For
            // example, if layer 1 holds the 0.6 set in OnActivate, one subtask gives 0.8 and a
            // second gives 1.0.
            Ctx.Deps.MusicController.SetLayerIntensities(Ctx.Deps.MusicController.GetLayerIntensity(1) + 0.2f);
        }

        private void NarrationIntroStopped(Narration narration)
        {
            if (narration.Voiceover == "hello1")
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("hello3"));
            }
            else if (narration.Voiceover == "hello3")
            {
                // The task is added only after "hello3" stops, so it depends on that narration
                // finishing and firing the event.
                lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(InterfaceIntroductionTask.Create());
                Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryStarted);
            }
        }

        public override void OnFinish()
        {
            base.OnFinish();
            PlayerSettings.SetFirstTimePlayer(false);
        }


        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.MusicController.EnsurePlaying("Recollection");
            Ctx.Deps.MusicController.SetIntensityOverride(1);
            Ctx.Deps.MusicController.SetLayerIntensities(0.6f);
            Ctx.Deps.IllustrationController.StartOfficeIntroIllustration();


            // After a 5-second delay, DOTween moves intensity from its current value to 5 over 13
            // seconds, passing false as the setter's second argument.
            DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value, false), 5f, 13).SetDelay(5).Play();
        }


        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= NarrationIntroStopped;
            Ctx.Deps.EventManager.SubTaskFulfilled -= SubtaskFulfilled;
        }

        public override SavedChapterState GetSavedState()
        {
            return new IntroductionChapterState(this);
        }

        [Serializable]
        public class IntroductionChapterState : SavedChapterState
        {
            private SavedNodeReference semaphore;

            private IntroductionChapterState()
            {
            }

            public IntroductionChapterState(IntroductionChapter item) : base(item)
            {
                semaphore = new SavedNodeNameReference(item.semaphore);
            }

            public override Chapter Load()
            {
                var chapter = new IntroductionChapter((Semaphore)semaphore.GetNode());
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
