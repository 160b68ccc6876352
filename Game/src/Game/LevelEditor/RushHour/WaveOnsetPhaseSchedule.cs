using Game.Hud;
using Game.Hud.Contracts;
using Game.Hud.LeftPanel;
using UnityEngine;

namespace Game.LevelEditor.RushHour
{
	/// <summary>
	/// Ui view for showing a configured wave destination under selected wave onset phase within left panel list in the configuration menu
	/// </summary>
	public class WaveOnsetPhaseSchedule : AbstractListPanelItem<Contract.Contract>
	{
		[SerializeField] private UIElements.CustomCheckbox useScheduleCheckbox;
		[SerializeField] private WaveDestinations waveDestinations;
		[SerializeField] ContractButton contractButton;
		/// <summary>
		/// This is assigned by WaveOnsetPhaseContractList before each SetItem, and is the index
		/// into the contract's WaveOnsetPhasePresence.
		/// </summary>
		[HideInInspector] public int shownOnsetPhaseIndex;

		public override void SetItem(Contract.Contract contract, bool even)
		{
			base.SetItem(contract, even);
			Show();

			// The checkbox is set without notifying, so filling the row does not call
			// UseScheduleToggleClicked and write the value back.
			useScheduleCheckbox.SetIsOnWithoutNotify(contract.WaveOnsetPhasePresence[shownOnsetPhaseIndex]);

			waveDestinations.DisplayContract(contract);
			contractButton.AssignContract(contract);
		}

		public void UseScheduleToggleClicked()
		{
			Item.WaveOnsetPhasePresence[shownOnsetPhaseIndex] = useScheduleCheckbox.IsOn;
		}
	}
}
