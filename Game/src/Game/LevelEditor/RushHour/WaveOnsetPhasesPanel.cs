/*
 * Editor panel that shows the rush hour wave onset phases as a graph of duration against
 * intensity, next to a phase list and a per-phase contract list. On show, it subscribes to the
 * controller's events, pads or trims each contract's presence list to the phase count, shows both
 * lists, draws the graph after the frame ends, and selects phase 0. Graph clicks, the lists and
 * the next/previous buttons all raise WaveOnsetPhaseSelected, and that event comes back here as
 * ShownPhase. The setter passes the index on to the contract list and the graph highlight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Contract;
using Game.Controller;
using Game.Hud;
using static Game.LevelStorage.LevelContent;
using UnityEngine;
using Utils;

namespace Game.LevelEditor.RushHour
{
	/// <summary>
	/// Ui view for configuring wave destinations for wave onset phases.
	/// </summary>
	/// <remarks>
	/// Not thread safe, all read / write methods should be called from render thread
	/// </remarks>
	public class WaveOnsetPhasesPanel : AbstractUiView
	{
		[SerializeField] private GraphTimeSpanInt graph;
		[SerializeField] private WaveOnsetPhaseContractList waveOnsetPhaseContractList;
		[SerializeField] private WaveOnsetPhasesList waveOnsetPhasesList;
		
		[SerializeField, Header("Localizations")]
		private CachedLocalizedString lsWaveOnsetPhasesGraphXDescription;
		[SerializeField]
		private CachedLocalizedString lsWaveOnsetPhasesGraphYDescription;
		[SerializeField]
		private CachedLocalizedString lsWaveOnsetPhases;
		
		/// <summary>
		/// Starts at -1 so that the first assignment of 0 in OnShow is not dropped as unchanged.
		/// </summary>
		private int shownPhase = -1;

		public int ShownPhase
		{
			get => shownPhase;
			set
			{
				// This check ends the event round trip. The setter raises WaveOnsetPhaseSelected,
				// OnWaveOnsetPhaseSelected assigns the same value back, and the assignment stops
				// here.
				if (value < 0 || value == shownPhase)
				{
					return;
				}

				shownPhase = value;

				// Forward event based on message construct that main unity thread will be the one to update the ui looking at
				waveOnsetPhaseContractList.ShownPhase = shownPhase;
				graph.HighlightDataPoint(ShownPhase);
				Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(ShownPhase);
			}
		}

		private List<WaveOnsetPhase> waveOnsetPhases => Deps.LevelController.CurrentLevel?.RushHourConfiguration.waveOnsetPhases;
		
		#region Lifecycle
		protected override void OnShow()
		{
			base.OnShow();

			Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged += OnPhaseConfigurationChanged;
			Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseSelected += OnWaveOnsetPhaseSelected;

			// Needed for backwards compatibility
			Deps.EditorController.WaveOnsetConfigController.ApplyWaveOnsetPhasesToContracts();

			waveOnsetPhasesList.Show();
			waveOnsetPhaseContractList.Show();
			waveOnsetPhaseContractList.RefreshInMultipleFrames(true);

			// First drawn at the end of the frame by a coroutine; later configuration changes
			// redraw it immediately.
			StartCoroutine(ShowWaveOnsetPhasesGraphLate());

			// Set after subscribing, so the selection event raised by the setter also reaches this
			// panel's own handler.
			ShownPhase = 0;
		}

		protected override void OnHide()
		{
			base.OnHide();

			Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged -= OnPhaseConfigurationChanged;
			Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseSelected -= OnWaveOnsetPhaseSelected;

			waveOnsetPhasesList.Hide();
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Handles WaveOnsetPhaseConfigurationChanged event
		/// </summary>
		private void OnPhaseConfigurationChanged()
		{
			// Keeps the selection inside the list after a removal. For example, with phase index 2
			// shown and one of three phases removed, the count becomes 2 and the selection moves
			// to 0.
			if (ShownPhase > waveOnsetPhases.Count - 1)
			{
				ShownPhase = 0;
			}

			ShowWaveOnsetPhasesGraph();
		}
		#endregion

		private IEnumerator ShowWaveOnsetPhasesGraphLate()
		{
			yield return new WaitForEndOfFrame();
			ShowWaveOnsetPhasesGraph();
		}

		private void ShowWaveOnsetPhasesGraph()
		{
			if (Deps.LevelController.CurrentLevel == null)
			{
				return;
			}

			// Each phase becomes one point: its Duration on the x axis and its intensity on the y
			// axis.
			var waveOnsetPhasesDataPoints = new List<Tuple<TimeSpan, int>>();
			foreach (var phase in Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases)
			{
				waveOnsetPhasesDataPoints.Add(new Tuple<TimeSpan, int>(phase.Duration, phase.intensity));
			}

			var dataset = new Dictionary<DatasetMetaData, List<Tuple<TimeSpan, int>>>
			{
				{
					new DatasetMetaData(lsWaveOnsetPhases.GetLocalizedString(), Deps.Colors.UiSecondaryColor),
					waveOnsetPhasesDataPoints
				}
			};

			// The y axis runs from 0 to 100. Labels read as hours:minutes and percent, so 1 h 5
			// min shows as "01:05" and 80 as "80%". Clicking a point raises the selection event.
			graph.ShowGraph(
				dataset,
				GraphTimeSpanInt.GraphVisualType.Area,
				TimeSpan.Zero,
				TimeSpan.FromMinutes(1),
				0,
				100,
				_x => $"{_x.Hours:D2}:{_x.Minutes:D2}",
				_y => $"{_y}%",
				lsWaveOnsetPhasesGraphXDescription.GetLocalizedString(),
				lsWaveOnsetPhasesGraphYDescription.GetLocalizedString(),
				null,
				null,
				phase => { Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(phase); });

			// Redrawing may drop the highlight, so the current phase is marked again.
			graph.HighlightDataPoint(ShownPhase);
		}

		/// <summary>
		/// Handles WaveOnsetPhaseSelected event
		/// </summary>
		private void OnWaveOnsetPhaseSelected(int selectedPhase)
		{
			ShownPhase = selectedPhase;
		}

		/// <summary>
		/// Show next phases configuration
		/// </summary>
		public void ShowNextPhase()
		{
			// With one phase or none, there is nothing to step to.
			if (waveOnsetPhases.Count <= 1)
			{
				return;
			}

			// Wraps from the last phase back to the first.
			if (ShownPhase == waveOnsetPhases.Count - 1)
			{
				ShownPhase = 0;
			}
			else
			{
				ShownPhase++;
			}

			// The setter has already raised the event; this second raise returns with the same
			// index and stops at the unchanged check.
			Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(ShownPhase);
		}

		/// <summary>
		/// Show previous phases configuration
		/// </summary>
		public void ShowPreviousPhase()
		{
			if (waveOnsetPhases.Count <= 1)
			{
				return;
			}

			// Wraps from the first phase to the last; with 4 phases, 0 goes to 3.
			if (shownPhase == 0)
			{
				ShownPhase = waveOnsetPhases.Count - 1;
			}
			else
			{
				ShownPhase--;
			}

			Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(ShownPhase);
		}
	}
}
