using System;
using System.Collections.Generic;
using System.Linq;
using Game.Narrations;
using Game.Story.Triggers;
using UnityEngine;


namespace Game.Story.Tutorial.WavesOfChaosChapters {
	/// <summary>
	/// Plays a narration after a finished wave, unless the player has muted these narrations.
	/// Narrations that were already played are not repeated until all narrations of the wave range were played.
	/// </summary>
	public class WaveFinishedNoteChapter : TriggerBasedChapter<Tuple<int, bool>> {
		/// <summary>
		/// Serializable because the saved chapter state stores these entries.
		/// </summary>
		[Serializable]
		private struct NarrationToPlay {
			public string narrationKey;
			public bool narrationPlayedState;
			public int fromWaveNumber;
			public int toWaveNumber;

			public NarrationToPlay(string narrationKey, bool narrationPlayedState, int fromWaveNumber, int toWaveNumber) {
				this.narrationKey = narrationKey;
				this.fromWaveNumber = fromWaveNumber;
				this.toWaveNumber = toWaveNumber;
				this.narrationPlayedState = narrationPlayedState;
			}
		}

		/// <summary>
		/// Entries are structs, so a changed 'played' flag has to be written back into the list by
		/// index.
		/// </summary>
		private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay> {
			new NarrationToPlay("wave1_finished_woc", false, 1, 1),
			new NarrationToPlay("wave[2-4]1_finished_woc", false, 2, 4),
			new NarrationToPlay("wave[2-4]2_finished_woc", false, 2, 4),
			new NarrationToPlay("wave[2-4]3_finished_woc", false, 2, 4),
			new NarrationToPlay("wave[2-4]4_finished_woc", false, 2, 4),
			new NarrationToPlay("wave[2-4]5_finished_woc", false, 2, 4),
			new NarrationToPlay("wave[5-7]1_finished_woc", false, 5, 7),
			new NarrationToPlay("wave[5-7]2_finished_woc", false, 5, 7),
			new NarrationToPlay("wave[5-7]3_finished_woc", false, 5, 7),
			new NarrationToPlay("wave[5-7]4_finished_woc", false, 5, 7),
			new NarrationToPlay("wave[8-9]1_finished_woc", false, 8, 9),
			new NarrationToPlay("wave[8-9]2_finished_woc", false, 8, 9),
			new NarrationToPlay("wave[8-9]3_finished_woc", false, 8, 9),
			new NarrationToPlay("wave10_finished_woc", false, 10, 10),
		};

		private int waveOrdinal;

		public WaveFinishedNoteChapter() {
			SetTrigger(new WaveFinishedTrigger());

			// Without the tutorial the wave-1 entry is dropped, so wave 1 then has no candidates
			// and only resets.
			if (!Level.Waves.StartWaveChapter.ShouldRunTutorial())
				narrations.RemoveAt(0);
		}

		public override bool Reusable => true;

		protected override bool DelayedActivationAllowed => true;

		/// <summary>
		/// Item2 set skips the narration for that wave. Muted rush narrations also suppress it.
		/// </summary>
		protected override bool OnTrigger(Tuple<int, bool> wave) {
			return !wave.Item2 && !PlayerSettings.HasMutedRushNarrations();
		}

		public override void OnActivate() {
			base.OnActivate();

			this.waveOrdinal = this.trigger.Context.Item1;

			// A narration matches when fromWaveNumber <= wave <= toWaveNumber and it was not
			// played yet; wave 3 picks among the five [2-4] entries.
			var potentialNarrations = this.narrations
				.Where(narration => narration.fromWaveNumber <= waveOrdinal && narration.toWaveNumber >= waveOrdinal && !narration.narrationPlayedState)
				.ToList();

			// A default struct has a null key, which the check below treats as "nothing left to
			// play".
			NarrationToPlay selectedNarration = default;
			if (potentialNarrations.Count > 0)
				selectedNarration = potentialNarrations[UnityEngine.Random.Range(0, potentialNarrations.Count)];

			// all narrations for the current wave were played -> reset their 'played' state
			if (string.IsNullOrEmpty(selectedNarration.narrationKey)) {
				// When every candidate is used up, this wave shows no narration; it only clears
				// the flags of its range, so the next wave in that range plays again.
				for (var i = 0; i < narrations.Count; i++) {
					var narration = narrations[i];
					if (narration.fromWaveNumber <= waveOrdinal && narration.toWaveNumber >= waveOrdinal) {
						narration.narrationPlayedState = false;
						narrations[i] = narration;
					}
				}
			} else {
				selectedNarration.narrationPlayedState = true;
				// The match is by key, since the selected value is a copy and not the list entry
				// itself.
				var selectedIndex = narrations.FindIndex(narration => narration.narrationKey == selectedNarration.narrationKey);
				if (selectedIndex >= 0)
					narrations[selectedIndex] = selectedNarration;
				RunNarration(new NarrationDefinition(selectedNarration.narrationKey).Immediately());
			}

			PlayerSettings.SetPlayedWavesOfChaos(true);
			this.trigger.Clear(); // no retriggering when loading from save
		}

		public override bool IsFinished() {
			// The chapter counts as finished once the trigger has been cleared in OnActivate.
			return !this.trigger.HasBeenTriggered();
		}

		public override SavedChapterState GetSavedState() {
			return new WaveFinishedNoteChapterState(this);
		}


		[Serializable]
		public class WaveFinishedNoteChapterState : TriggerBasedChapterState{
			/// <summary>
			/// The 'played' state for each narration in the narration list.
			/// The indexes in this list match exactly Narration-Keys in <see cref="narrations"/> and its indexes. 
			/// 
			/// Needed for <see cref="Load()"/>
			/// </summary>
			private readonly List<NarrationToPlay> narrations;

			private WaveFinishedNoteChapterState() : base(){}

			public WaveFinishedNoteChapterState(WaveFinishedNoteChapter item) : base(item) {
				// ToList copies the struct values, so later changes to the chapter do not alter
				// the saved state.
				this.narrations = item.narrations.ToList();
			}

			public override Chapter Load() {
				var chapter = new WaveFinishedNoteChapter();

				// get index for each narrationKey in the original narration list
				var ordinal = 0;
				// Keys must be unique or ToDictionary throws; the index follows list order.
				var narrationKeyIndexMapping = chapter.narrations.ToDictionary(n => n.narrationKey, _ => ordinal++);
			
				// update the 'played'-state for each narration in the original list with the now restored narrationList.
				foreach (var savedNarration in this.narrations) {
					// skip narrations that are not in the original list
					if (!narrationKeyIndexMapping.ContainsKey(savedNarration.narrationKey))
						continue;

					// restore saved narration state
					var narrationIndex = narrationKeyIndexMapping[savedNarration.narrationKey];
					// Saved keys that the new chapter dropped, such as the wave-1 entry without
					// the tutorial, are skipped above, so indexes stay valid.
					chapter.narrations[narrationIndex] = savedNarration;
				}
			
				// The narration states are restored before LoadBase.
				LoadBase(chapter);
				return chapter;
			}
		}
	}

}
