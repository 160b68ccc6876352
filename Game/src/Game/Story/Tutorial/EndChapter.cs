/*
 * Holds two narrative tutorial chapters. The end chapter plays four closing narrations while hints
 * are held back, then turns hints on when it finishes. The timetable-map chapter chains its
 * narrations through OnNarrationStopped: the intro leads to a prompt narration, then a modal
 * asking whether to play the Wakefield map. Accepting saves the game and starts Wakefield with
 * that save as the previous one. Because the flag is saved as set, registering that save later
 * finishes the chapter at once.
 */
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Story;
using Game.Time;
using System;
using UnityEngine;

namespace Game.Story.Tutorial
{
	public class EndChapter : NarrativeChapter
	{
		[Serializable]
		public class EndChapterState : SavedNarrativeChapterState
		{
			private EndChapterState()
			{
			}

			public EndChapterState(EndChapter item) : base(item)
			{
			}

			public override Chapter Load()
			{
				var instance = new EndChapter();
				LoadBase(instance);
				return instance;
			}
		}

		public override void OnRegister()
		{
			base.OnRegister();
			// Hints stay suppressed for as long as this chapter is registered; OnDestroy switches
			// this off again.
			Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = true;
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();
			// The four end narrations are handed to RunNarration one after another, in this order.
			RunNarration(new NarrationDefinition("end1"));
			RunNarration(new NarrationDefinition("end2"));
			RunNarration(new NarrationDefinition("end3"));
			RunNarration(new NarrationDefinition("end4"));
		}

		public override void OnFinish()
		{
			base.OnFinish();
			// Finishing the tutorial toggles hints and drops any music intensity override left by
			// earlier chapters.
			Ctx.Deps.GameControllers.HintsController.ToggleHints();
			Ctx.Deps.MusicController.ClearIntensityOverride();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = false;
			Ctx.Deps.MusicController.ClearIntensityOverride();
		}

		public override SavedChapterState GetSavedState() => new EndChapterState(this);
	}

	public class FirstTimetableMapChapter : NarrativeChapter
	{
		[Serializable]
		public class FirstTimetableMapChapterState : SavedNarrativeChapterState
		{
			/// <summary>
			/// True once the player accepted the Wakefield modal; it travels in the save made
			/// before the map loads.
			/// </summary>
			private bool hasPlayedTimetableMap;

			private FirstTimetableMapChapterState()
			{
			}

			public FirstTimetableMapChapterState(FirstTimetableMapChapter item) : base(item)
			{
				hasPlayedTimetableMap = item.hasPlayedTimetableMap;
			}

			public override Chapter Load()
			{
				var instance = new FirstTimetableMapChapter
				{
					hasPlayedTimetableMap = hasPlayedTimetableMap
				};

				LoadBase(instance);
				return instance;
			}
		}
		private bool hasPlayedTimetableMap;

		public override bool ShouldActivate => true;

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();

			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();

			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		private void OnNarrationStopped(Narration narration)
		{
			switch (narration.Voiceover)
			{
				case "play_timetable_wakefield":
					// Each narration that ends starts the next step: intro, then prompt, then
					// modal, then the final narration that loads the map.
					Ctx.Deps.NarrationController.Play(new NarrationDefinition("play_timetable_start").Immediately());
					return;
				case "play_timetable_start":
					PlayerSettings.SetStoryPromptedForTimetableMode(true);
					PlayMapModal modal = ModalDialogUiController.CreateCustom<PlayMapModal>();
					// If the custom modal can't be created, the chain stops here with no choice
					// offered.
					if (modal == null)
						return;

					modal.Show("Wakefield",
					() =>
					{
						// Time is paused and the screen blacked out before the closing narration,
						// whose end triggers LoadTimetableMap.
						hasPlayedTimetableMap = true;
						Ctx.Deps.GameControllers.TimeController.PauseTime();
						Ctx.Deps.OverlayController.ShowBlackoutOverlay(fadeTime: 0.5f);
						RunNarration(new NarrationDefinition("play_timetable_end").Immediately());
					},
					() =>
					{
						hasPlayedTimetableMap = false;
						RunNarration(new NarrationDefinition("play_timetable_decline").Immediately());
					});

					return;
				case "play_timetable_end":
					// The next chapter is told the map was played before the game is saved, so the
					// saved state already holds it.
					Ctx.Deps.StoryController.GetChapter<AfterFirstTimetableMapChapter>().HasPlayedTimetableMap = true;
					LoadTimetableMap();
					break;
			}
		}

		private void LoadTimetableMap()
		{
			// The save callback gets the save name, which Wakefield's map settings store as the
			// previous save.
			Ctx.Deps.GameController.SaveGameAndWait("Before Wakefield", saveName =>
			{
				var mapSettings = new Level.MapStartSettings.MapSettingsBuilder()
					.PreviousSave(saveName)
					.Build();
				var levelDefinition = Ctx.Deps.StorageController.GetLevelDefinition(Level.Storage.Main, "Wakefield");

				SceneController.Instance.StartNewGameWithoutReloadingScene(levelDefinition, mapSettings, true);
			});
		}

		public override void OnRegister()
		{
			base.OnRegister();
			// A save made after accepting has the flag set; registering it while this chapter is
			// active finishes the chapter instead of replaying the prompt.
			if (hasPlayedTimetableMap && Ctx.Deps.StoryController.ActiveChapter.GetType() == typeof(FirstTimetableMapChapter))
			{
				Ctx.Deps.StoryController.FinishChapter();
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// Clears the blackout and detail panel left from before, then starts the chain with
			// the intro narration at normal speed.
			Ctx.Deps.OverlayController.HideBlackoutOverlay();
			Ctx.Deps.ActiveDetailPanel.Hide();
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("play_timetable_wakefield").Immediately());
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
		}

		public override SavedChapterState GetSavedState() => new FirstTimetableMapChapterState(this);
	}
}
