/*
 * Panel bound to the contract controller's automation settings: which recurrent and one-time
 * contract kinds are accepted, a minimum reward and a mandatory station. On show it hides toggles
 * for unresearched features, loads current values into the controls without firing their
 * callbacks, and reports its visibility change, as it also does on hide. The public handlers write
 * control state back to the controller, skipping settings whose research is missing.
 */
using System;
using TMPro;
using UIElements;
using UnityEngine;
using Game.Controller;
using Game.Contract;
using Game.Context;
using Utils;

namespace Game.Hud.LeftPanel {
	[Obsolete("Replaced by AutomatedContractsManagerPanelView")]
	public class AutoContractsManagerPanel : AbstractUiView {
		protected CachedLocalizedString lsAllocationStateNotFree;
		protected CachedLocalizedString lsConnectedTracksNotFree;

		public GameObject DirectionTitle;
		public MultiTargetToggle ToggleDirectionThrough;
		public MultiTargetToggle ToggleDirectionIn;
		public MultiTargetToggle ToggleDirectionOut;

		[Header("Contract type UI")]
		public GameObject OneTimeContractsTitle;
		public MultiTargetToggle toggleRecurrentAll;
		public MultiTargetToggle toggleRecurrentIC;
		public MultiTargetToggle toggleRecurrentCommuter;
		public MultiTargetToggle toggleRecurrentUrban;
		public MultiTargetToggle toggleOneTimeAll;
		public MultiTargetToggle toggleOneTimeFreight;
		public MultiTargetToggle toggleOneTimeIC;

		[Header("Minimum reward UI")]
		public TMP_InputField minimumRewardInput;

		[Header("Regional contract UI")]
		public Game.Automation.SelectObject stationSelectorRegional;

		private IContractController contractController;

		protected override void Awake() {
			base.Awake();
			// Cached once; every read and write below goes through this controller.
			contractController = Context.Ctx.Deps.ContractController;
		}
		
		protected override void OnShow() {
			base.OnShow();
			UpdateVisibility();
			UpdateValues();
			Deps.EventManager.TriggerUIPanelVisibilityChanged(this);
		}

		protected override void OnHide() {
			base.OnHide();
			Deps.EventManager.TriggerUIPanelVisibilityChanged(this);
		}

		private void UpdateVisibility() {
			toggleRecurrentUrban.gameObject.SetActive(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts));

			var hasOneTimeContracts =
				Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr);
			// hasICFreight is fixed false, so the one-time IC toggle stays hidden and the title's
			// visibility follows freight research alone.
			var hasICFreight = false;
			toggleOneTimeFreight.gameObject.SetActive(hasOneTimeContracts);
			toggleOneTimeIC.gameObject.SetActive(hasICFreight);
			OneTimeContractsTitle.SetActive(hasOneTimeContracts || hasICFreight);

			var hasDirection = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegCoachYardStabling);
			ToggleDirectionThrough.gameObject.SetActive(hasDirection);
			ToggleDirectionIn.gameObject.SetActive(hasDirection);
			ToggleDirectionOut.gameObject.SetActive(hasDirection);
			DirectionTitle.gameObject.SetActive(hasDirection);
		}

		private void UpdateValues() {
			// SetIsOnWithoutNotify loads state without raising the toggles' change events, so
			// filling the controls triggers no change callbacks.
			toggleRecurrentIC.SetIsOnWithoutNotify(contractController.ICEnabled);
			toggleRecurrentCommuter.SetIsOnWithoutNotify(contractController.CommuterEnabled);
			toggleRecurrentUrban.SetIsOnWithoutNotify(contractController.UrbanEnabled);
			toggleOneTimeFreight.SetIsOnWithoutNotify(contractController.FreightEnabled);

			// A null minimum reward shows as an empty field, matching how OnChangeMinimumReward
			// maps a blank entry back to null.
			minimumRewardInput.text = contractController.MinimumReward.HasValue
				? contractController.MinimumReward.Value.ToString()
				: "";

			if(contractController.MandatoryStation ==null)
				stationSelectorRegional.ClearSelection();
			else {
				stationSelectorRegional.OnStationSelected(contractController.MandatoryStation, false);
			}
		}

		public void OnTogglesToggled() {
			contractController.ICEnabled = toggleRecurrentIC.isOn;
			contractController.CommuterEnabled = toggleRecurrentCommuter.isOn;
			// Urban and freight flags are written only once researched, so a hidden toggle cannot
			// change them.
			if(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.UrbanContracts))
				contractController.UrbanEnabled = toggleRecurrentUrban.isOn;

			if(Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr))
				contractController.FreightEnabled = toggleOneTimeFreight.isOn;
		}

		public void OnStationSelected() {
			if(stationSelectorRegional.SelectedStation==null)
				contractController.MandatoryStation = null;
			else {
				contractController.MandatoryStation = stationSelectorRegional.SelectedStation;
			}

		}

		public void OnChangeMinimumReward() {
			if(StringUtils.IsNullEmptyOrWhiteSpace(minimumRewardInput.text)) {
				contractController.MinimumReward = null;
				return;
			}

			// Non-numeric text, e.g. "12a", is rejected by reloading the fields from the
			// controller, restoring the last stored reward; a value like "500" is stored as 500.
			if(!int.TryParse(minimumRewardInput.text, out var newReward)) {
				UpdateValues();
				return;
			}

			contractController.MinimumReward = newReward;
		}

	}
}
