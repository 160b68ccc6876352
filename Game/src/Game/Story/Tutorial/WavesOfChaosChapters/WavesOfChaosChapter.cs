using System;
using System.Linq;
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using Game.Train;
using UnityEngine.Events;
using static Game.Context.Ctx;


namespace Game.Story.Tutorial.WavesOfChaosChapters {
	/// <summary>
	/// Stages the first wave: intro narration, connect two stations, accept a train, then use an
	/// automatic signal, with music intensity following each step.
	/// </summary>
	public class WavesOfChaosChapter : Chapter {
		private readonly Station fromStation;
		private readonly Station toStation;

		private bool wasTasksStarted;
		private bool chapterWasFailed;
		private bool wasAcceptTrainTaskStarted;
		private bool failedBecauseOfWrongPlatform;
		private Tweener musicIntensityTween;
		
		// skip tasks and finish with toot-toot & slowmo
		private bool hasToFinishWithoutTasks;

		public override bool ShouldActivate => true;

		public WavesOfChaosChapter(Station fromStation, Station toStation) {
			this.fromStation = fromStation;
			this.toStation = toStation;
		}

		protected override void AfterActivationOrLoadAsActive() {
			base.AfterActivationOrLoadAsActive();

			// Every handler added here is removed in OnDestroy; the subscriptions run again when a
			// save is loaded with this chapter active.
			Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);

			// set this manually so no criteria (like 'ESC-pressed') can change it to default value kInitialTimeSpeedConstraint
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
			
			// game controller should return false on IsIngame so the game will not be paused
			Ctx.Deps.GameControllers.TimeController.Stopped = true;
			
			// start train music
			Ctx.Deps.MusicController.EnsurePlaying();
			// Intensity 0 keeps the music quiet while the intro narration plays.
			Ctx.Deps.MusicController.SetIntensityOverride(0);
		}

		public override void OnFinish() {
			base.OnFinish();
			// Cleared before the early returns so the time speed constraint is released on every
			// finish path.
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
			if (this.hasToFinishWithoutTasks)
				return;

			if (this.failedBecauseOfWrongPlatform) {
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("accept_train_failed_woc").Immediately());
				return;
			}

			// With no last task, or one whose condition fails, the tutorial counts as failed.
			if (this.lastTask == null || (this.lastTask != null && !this.lastTask.CheckFulfillCondition())) {
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("tutorial_failed_woc")
					.Immediately());
				this.chapterWasFailed = true;
			}
		}

		public override void OnDestroy() {
			base.OnDestroy();
			Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);

			// game controller should return false on IsIngame so the game will not be paused
			Ctx.Deps.GameControllers.TimeController.Stopped = false;
			
			// restore default time speed constraint if the last train was destroyed
			// if another train is spawned it will be updated in a few frames
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
		}

		private void OnTrainSpawned(object[] args) {
			// Only the first relevant spawn is handled; once the auto signal task exists or the
			// chapter failed, further spawns are ignored.
			if (chapterWasFailed || this.lastTask != null)
				return;

			var train = (Train.Train) args[0];
			var trainPosition = (Connection) args[1];

			// stop music before failing or when train reached target
			Ctx.Deps.MusicController.SetIntensityOverride(4);

			// A train that spawns before the intro narration ended fails the chapter.
			if (!wasTasksStarted) {
				this.chapterWasFailed = true;
				return;
			}
			
			// train can only be stopped on end platform
			if (trainPosition.EndPoints.OfType<Semaphore>().All(endPoint => endPoint.Connections.Count != 2)) {
				// The wrong-platform narration is used only if the accept-train task was already
				// given.
				if (wasAcceptTrainTaskStarted)
					failedBecauseOfWrongPlatform = true;
				
				this.chapterWasFailed = true;
				return;
			}

			// no auto signal could be found
			// prevents fails at waves of chaos where the first train doesn't have an auto signal at its platform
			var signal = ((Connection)args[1]).EndPoints
				.OfType<Semaphore>()
				.Where(endPoint => endPoint.Type == Semaphore.SemaphoreType.Auto)
				.FirstOrDefault();
			// Finishes without the auto-signal task instead of failing the chapter.
			if (signal == null) {
				this.hasToFinishWithoutTasks = true;
				OnFinish();
				return;
			}
			
			this.lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(UseAutoSignalWocTask.Create(signal));
		}

		/// <summary>
		/// Reacts only to the end of the intro; the tasks begin after the voiceover stops.
		/// </summary>
		private void OnNarrationStopped(Narration narration) {
			// has mission not failed
			if (!chapterWasFailed && narration.Voiceover == "waves_of_chaos_intro") {
				// mild music
				Ctx.Deps.MusicController.SetIntensityOverride(1f);

				wasTasksStarted = true;
				// unpause game
				Ctx.Deps.GameControllers.TimeController.Stopped = false;
				
				// restore default time speed constraint so the first train doesn't have to wait
				// until the player has selected a new time speed
				Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
			
				// connect tracks
				Ctx.Deps.GameControllers.TasksController.AddTask(ConnectStationsTask.Create(fromStation, toStation));
				return;
			}

			// This narration starts only under the RushHourTrial continuation flag; the chapter
			// then ends through IsFinished without its own tasks.
			if (narration.Voiceover.Equals("rush_hour_story_intro")) {
				// rush hours story chapter will show task so skip rush hours waves of chaos mission (pfify, toot-toot and slowmotion)
				this.hasToFinishWithoutTasks = true;
			}
		}

		private void TaskFulfilled(Task task) {
			// Ignored after a failure, so a late connection does not restart the flow.
			if (task is ConnectStationsTask && !this.chapterWasFailed) {
				this.wasAcceptTrainTaskStarted = true;
				Ctx.Deps.GameControllers.TasksController.AddTask(AcceptTrainWocTask.Create(this.fromStation));
				
				Ctx.Deps.MusicController.SetIntensityOverride(3);
				return;
			}

			if (task is UseAutoSignalWocTask) {
				// don't end with to much happy music here;
				// train music nearly done here (blend-out)
				Ctx.Deps.MusicController.SetIntensityOverride(5);
			}
		}

		public override bool IsFinished() {
			return base.IsFinished() || this.chapterWasFailed || this.hasToFinishWithoutTasks;
		}

		public override void OnRegister() {
			base.OnRegister();

			// The continuation flag chooses which intro plays; OnNarrationStopped acts on that
			// choice.
			if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial") {
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("rush_hour_story_intro")
					.Immediately());
			} else {
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("waves_of_chaos_intro")
					.Immediately());
			}

			// Tweens the music intensity from its current value up to 5 over 27 seconds.
			this.musicIntensityTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity,
				val => Ctx.Deps.MusicController.SetIntensityOverride(val),
				5, 27f).Play();
		}

		public override SavedChapterState GetSavedState() {
			return new WavesOfChaosChapterState(this);
		}


		[Serializable]
		public class WavesOfChaosChapterState : SavedChapterState {
			private readonly SavedStationReference fromStation;
			private readonly SavedStationReference toStation;
			private readonly bool wasTasksStarted;
			/// <summary>
			/// Holds chapterWasFailed under a different name; Load maps it back.
			/// </summary>
			private readonly bool chapterWasSkipped;
			private readonly bool wasAcceptTrainTaskStarted;

			/// <summary>
			/// Parameterless constructor for deserialization.
			/// </summary>
			private WavesOfChaosChapterState() {
			}

			public WavesOfChaosChapterState(WavesOfChaosChapter item) : base(item) {
				this.fromStation = new SavedStationReference(item.fromStation);
				this.toStation = new SavedStationReference(item.toStation);
				this.wasTasksStarted = item.wasTasksStarted;
				// hasToFinishWithoutTasks and failedBecauseOfWrongPlatform are not stored, so they
				// are false after a load.
				this.chapterWasSkipped = item.chapterWasFailed;
				this.wasAcceptTrainTaskStarted = item.wasAcceptTrainTaskStarted;
			}

			public override Chapter Load() {
				var chapter = new WavesOfChaosChapter(this.fromStation.Load(), this.toStation.Load()) {
					wasTasksStarted = this.wasTasksStarted,
					chapterWasFailed = this.chapterWasSkipped,
					wasAcceptTrainTaskStarted = this.wasAcceptTrainTaskStarted,
				};
				LoadBase(chapter);
				return chapter;
			}
		}
	}
}
