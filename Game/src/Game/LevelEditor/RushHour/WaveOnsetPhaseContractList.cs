/*
 * Lists every contract as a row for the phase chosen through ShownPhase, so the user can tick
 * which contracts take part in that phase. Each row receives the phase index before it is filled.
 * The list refreshes when ShownPhase is set and when the phase configuration changes while the
 * list is shown. It subscribes in Awake and unsubscribes in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Hud;
using static Game.LevelStorage.LevelContent;
using TMPro;
using UnityEngine;

namespace Game.LevelEditor.RushHour
{
	/// <summary>
	/// Ui view for listing contracts(=train services) for a selected wave onset phase so that the producer can configure which phases they apply to
	/// </summary>
	public class WaveOnsetPhaseContractList : AbstractListPanel<Contract.Contract, WaveOnsetPhaseSchedule>
	{
		[SerializeField] private TextMeshProUGUI shownPhaseNumber;

		[SerializeField] private WaveOnsetPhaseSchedule waveOnsetPhaseSchedulePrefab;

		protected override bool ManualLayout => false;

		/// <summary>
		/// -1 means no phase is chosen; GetItems then returns an empty list.
		/// </summary>
		private int shownPhase = -1;

		private List<WaveOnsetPhase> waveOnsetPhases => Deps.LevelController.CurrentLevel?.RushHourConfiguration.waveOnsetPhases;

		public int ShownPhase
		{
			get => shownPhase;
			set
			{
				shownPhase = value;

				// The label is 1-based: index 0 displays "1".
				shownPhaseNumber.text = (ShownPhase + 1).ToString();
				RefreshInMultipleFrames(true);
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged += OnPhaseConfigurationChanged;
		}

		private void OnDestroy()
		{
			Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged -= OnPhaseConfigurationChanged;
		}

		protected override WaveOnsetPhaseSchedule GetItemPrefab() => waveOnsetPhaseSchedulePrefab;

		protected override IList<Contract.Contract> GetItems()
		{
			// Empty when there is no current level, no phase is chosen, or no phases exist.
			if (waveOnsetPhases == null || ShownPhase < 0 || waveOnsetPhases.Count == 0)
			{
				return new List<Contract.Contract>();
			}

			return Deps.ContractController.Contracts.ToList();
		}

		protected override void SetItem(WaveOnsetPhaseSchedule panelItem, Contract.Contract item, bool evenItem)
		{
			// Set before base.SetItem, because the row reads WaveOnsetPhasePresence at this index
			// while filling itself.
			panelItem.shownOnsetPhaseIndex = ShownPhase;
			base.SetItem(panelItem, item, evenItem);
		}

		private void OnPhaseConfigurationChanged()
		{
			// Changes made while hidden cause no refresh; setting ShownPhase refreshes the list
			// again later.
			if (!IsShown())
			{
				return;
			}
			
			RefreshInMultipleFrames(true);
		}
	}
}
