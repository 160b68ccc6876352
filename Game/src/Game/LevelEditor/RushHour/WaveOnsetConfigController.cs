using System;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Controller;
using Game.Level;
using static Game.LevelStorage.LevelContent;

namespace Game.LevelEditor.RushHour
{
	/// <summary>
	/// Controller for handling interactions towards the Wave Onsets Phase configuration and trigger <see cref="WaveOnsetPhaseSelected"/> event configuration when changes needs to be propagated
	/// </summary>
	public class WaveOnsetConfigController : AbstractController, IWaveOnsetConfigController
	{
		#region Public members
		/// <summary>
		/// Event triggered when a wave onset schedule is selected
		/// </summary>
		public event IWaveOnsetConfigController.WaveOnsetPhaseSelectedHandler WaveOnsetPhaseSelected;

		public void TriggerWaveOnsetPhaseSelected(int dataIndexClicked)
		{
			WaveOnsetPhaseSelected?.SafeInvoke(dataIndexClicked);
		}

		/// <summary>
		/// Event triggered when the configuration for a wave onset phase is changed
		/// <see cref="TriggerWaveOnsetPhaseSelected"/> needs to be triggered after this event to update rest of ui when needed
		/// </summary>
		public event IWaveOnsetConfigController.WaveOnsetPhaseConfigurationChangedHandler WaveOnsetPhaseConfigurationChanged;

		public void TriggerWaveOnsetPhaseConfigurationChanged()
		{
			WaveOnsetPhaseConfigurationChanged?.SafeInvoke();
		}
		#endregion

		#region Private members
		/// <summary>
		/// Each new phase starts at 4 minutes and 80 intensity. ResetToDefault and the backfill for
		/// older levels both go through AddPhase, so they get these values too.
		/// </summary>
		private readonly TimeSpan defaultOnsetDuration = TimeSpan.FromMinutes(4);
		private const int defaultOnsetIntensity = 80;
		/// <summary>
		/// Duration changes wrap within these bounds. Stepping up from 60 minutes gives 1 minute,
		/// and stepping down from 1 minute gives 60.
		/// </summary>
		private readonly TimeSpan minPhaseDuration = TimeSpan.FromMinutes(1);
		private readonly TimeSpan maxPhaseDuration = TimeSpan.FromHours(1);
		private readonly double phaseDurationIncrement = TimeSpan.FromMinutes(1).TotalMinutes;

		private List<WaveOnsetPhase> waveOnsetPhases => Deps.LevelController.CurrentLevel?.RushHourConfiguration.waveOnsetPhases;
		#endregion

		/// <summary>
		/// Add new wave onset phase with default duration and intensity
		/// </summary>
		public void AddPhase()
		{
			// Each contract's WaveOnsetPhasePresence list must stay index-aligned with
			// waveOnsetPhases. Every add, move and remove here changes both lists together.
			waveOnsetPhases.Add(new WaveOnsetPhase(defaultOnsetDuration, defaultOnsetIntensity));

			// A new phase is switched on for every contract. Contracts whose presence list is null
			// are skipped and get filled later by ApplyWaveOnsetPhasesToContracts.
			Deps.ContractController.Contracts.ForEach(contract => contract.WaveOnsetPhasePresence?.Add(true));

			TriggerWaveOnsetPhaseConfigurationChanged();
			// The configuration-changed event fires first, so listeners rebuild before the new
			// last phase is selected.
			TriggerWaveOnsetPhaseSelected(waveOnsetPhases.Count - 1);
		}

		/// <summary>
		/// Change phase order by moving it one step front or back by one based on direction(-1 = move front one step, 1 = move back one step)
		/// </summary>
		public void ChangePhaseOrder(WaveOnsetPhase phaseToMove, int direction)
		{
			// With zero or one phase there is nothing to move, so the call does nothing and does
			// not throw.
			if (waveOnsetPhases.Count <= 1)
			{
				return;
			}

			var currentIndex = waveOnsetPhases.IndexOf(phaseToMove);
			switch (direction)
			{
				case -1 when currentIndex == 0: // Can't move further up
					throw new Exception("Received invalid direction");
				case -1:
					waveOnsetPhases.Remove(phaseToMove);
					waveOnsetPhases.Insert(currentIndex - 1, phaseToMove);
					TriggerWaveOnsetPhaseSelected(currentIndex - 1);
					break;
				// The move-down case only matches when the phase is not already last. Moving the
				// last phase down, or passing any direction other than -1 or 1, falls to default
				// and throws.
				case 1 when currentIndex != waveOnsetPhases.Count - 1: // Can't move further down
					waveOnsetPhases.Remove(phaseToMove);
					waveOnsetPhases.Insert(currentIndex + 1, phaseToMove);
					TriggerWaveOnsetPhaseSelected(currentIndex + 1);
					break;
				default:
					throw new Exception("Received invalid direction");
			}

			// The presence entries are swapped the same way the phase moved. For example, moving
			// index 2 up swaps entries 2 and 1, which keeps each contract aligned with its phase.
			Deps.ContractController.Contracts.Where(contract => contract.WaveOnsetPhasePresence != null).ToList().ForEach(contract => (contract.WaveOnsetPhasePresence[currentIndex], contract.WaveOnsetPhasePresence[currentIndex + direction]) = (contract.WaveOnsetPhasePresence[currentIndex + direction], contract.WaveOnsetPhasePresence[currentIndex]));

			TriggerWaveOnsetPhaseConfigurationChanged();
		}

		/// <summary>
		/// Change phase length by modifying it by one minutes based on value of durationChange(-1 = shorter, 1 = longer)
		/// </summary>
		public void ChangePhaseDuration(WaveOnsetPhase phaseToChange, int durationChange)
		{
			if (waveOnsetPhases.Count < 1)
			{
				return;
			}

			switch (durationChange)
			{
				// The bounds check uses Duration while the write goes to the raw duration field,
				// which is stored in minutes. A change of any size moves the duration by exactly
				// one step.
				case > 0 when phaseToChange.Duration >= maxPhaseDuration:
					phaseToChange.duration = minPhaseDuration.TotalMinutes;
					break;
				case > 0:
					phaseToChange.duration += phaseDurationIncrement;
					break;
				case < 0 when phaseToChange.Duration <= minPhaseDuration:
					phaseToChange.duration = maxPhaseDuration.TotalMinutes;
					break;
				case < 0:
					phaseToChange.duration -= phaseDurationIncrement;
					break;
			}

			TriggerWaveOnsetPhaseConfigurationChanged();
		}

		/// <summary>
		/// Change phase intensity by modifying it by ten based on value of intensityChange(-1 = decrease, 1 = increase)
		/// </summary>
		public void ChangePhaseIntensity(WaveOnsetPhase phaseToChange, int intensityChange)
		{
			if (waveOnsetPhases.Count < 1)
			{
				return;
			}

			switch (intensityChange)
			{
				// Intensity moves in steps of 10 and wraps past the ends of 0..100. For example,
				// 100 goes up to 0 and 0 goes down to 100.
				case > 0 when phaseToChange.intensity >= 100:
					phaseToChange.intensity = 0;
					break;
				case > 0:
					phaseToChange.intensity += 10;
					break;
				case < 0 when phaseToChange.intensity <= 0:
					phaseToChange.intensity = 100;
					break;
				case < 0:
					phaseToChange.intensity -= 10;
					break;
			}

			TriggerWaveOnsetPhaseConfigurationChanged();
		}

		/// <summary>
		/// Remove given wave onset phase. The presence of the phase in contracts will be removed also
		/// </summary>
		public void RemovePhase(WaveOnsetPhase phase)
		{
			// The index has to be read before the phase is removed. After removal it would point
			// at the next phase, or be -1.
			var indexToRemove = waveOnsetPhases.IndexOf(phase);

			Deps.ContractController.Contracts.ForEach(contract => contract.WaveOnsetPhasePresence?.RemoveAt(indexToRemove));

			waveOnsetPhases.Remove(phase);

			TriggerWaveOnsetPhaseConfigurationChanged();
		}

		/// <summary>
		/// Reset wave onset phase to one initial phase and clear the phase presence of all contracts
		/// </summary>
		public void ResetToDefault()
		{
			waveOnsetPhases.Clear();

			// Phases and presence lists are both emptied first. AddPhase then rebuilds them as a
			// single phase that every non-null contract has switched on.
			Deps.ContractController.Contracts.ForEach(contract => contract.WaveOnsetPhasePresence?.Clear());

			AddPhase();
		}

		/// <summary>
		/// Apply wave onset phases to contracts.
		/// </summary>
		/// <remarks>Needs for backwards compatibility with older legacy levels</remarks>
		public void ApplyWaveOnsetPhasesToContracts()
		{
			// This only applies to RushHour levels. When CurrentLevel is null, the
			// null-conditional makes the comparison unequal, so the method also returns.
			if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour)
			{
				return;
			}

			if (!Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.Any())
			{
				// A RushHour level loaded with no phases gets one default phase. This keeps later
				// index lookups from hitting an empty list.
				ResetToDefault();
			}

			var phaseCount = Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.Count;

			Deps.ContractController.Contracts.ForEach(contract =>
			{
				contract.WaveOnsetPhasePresence ??= new List<bool>(phaseCount);

				if (contract.WaveOnsetPhasePresence.Count == phaseCount)
				{
					return;
				}

				// Short lists are padded with true up to phaseCount. For example, with 1 entry and
				// 3 phases, two true entries are appended.
				if (contract.WaveOnsetPhasePresence.Count == 0 || contract.WaveOnsetPhasePresence.Count < phaseCount)
				{
					for (var j = 1; j <= phaseCount; j++)
					{
						if (contract.WaveOnsetPhasePresence.Count < j)
						{
							contract.WaveOnsetPhasePresence.Add(true);
						}
					}
					return;
				}

				// Extra trailing entries are dropped so that Count equals phaseCount.
				if (contract.WaveOnsetPhasePresence.Count > phaseCount)
				{
					contract.WaveOnsetPhasePresence.RemoveRange(phaseCount, contract.WaveOnsetPhasePresence.Count-phaseCount);
				}
			});
		}
	}
}
