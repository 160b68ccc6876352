/*
 * Binds the automated contract manager panel's checkboxes, minimum-reward field and
 * mandatory-station selector to the contract controller. Init, OnShow and completed research all
 * run UpdateSettings and then UpdateVisibility. UpdateSettings copies the controller's current
 * values into the widgets. UpdateVisibility enables only the widgets whose research the model
 * reports as done. The research subscription lasts only from OnShow to OnHide. User edits flow
 * back through the public callback methods, which write into the contract controller.
 */
using Game.Context;
using Game.Contract;
using Game.Hud.Panels;
using TMPro;
using UnityEngine;
using static Game.ResearchController;

namespace Game.Hud.InGame.ConfigurationPanel
{
    public class AutomatedContractsManagerPanelView : ConfigurationPanelView
    {
        #region Fields declaration

        [Header("Structural Settings")]
        [SerializeField]
        private UIElements.CustomCheckbox intercityCheckbox;
        [SerializeField]
        private UIElements.CustomCheckbox commuterCheckbox;
        [SerializeField]
        private UIElements.CustomCheckbox urbanCheckbox;
        [SerializeField]
        private UIElements.CustomCheckbox regionalCheckbox;
        [SerializeField]
        private UIElements.CustomCheckbox freightCheckbox;

        [Header("Financial Settings")]
        [SerializeField]
        private TMP_InputField minimumRewardInputField;
        [SerializeField]
        private UIElements.CustomInputField minimumRewardCustomInputField;

        [Header("Regional Settings")]
        [SerializeField]
        private Automation.SelectObject mandatoryStationSelector;

        /// <summary>
        /// Expression-bodied, so the controller is fetched from Deps on every access instead of
        /// being stored.
        /// </summary>
        private IContractController contractController => Deps.ContractController;

        /// <summary>
        /// Set by the 'as' cast in Init, so it is null when Init got another model type; OnShow
        /// checks for that before refreshing.
        /// </summary>
        private Variants.AutomatedContractsManagerPanelModel automatedContractsManagerPanelModel;

        #endregion Fields declaration

        #region Main methods

        public override void Init(ConfigurationPanelModel model)
        {
            base.Init(model);

            automatedContractsManagerPanelModel = model as Variants.AutomatedContractsManagerPanelModel;

            UpdateSettings();
            UpdateVisibility();
        }

        #endregion Main methods

        #region Events

        protected override void OnShow()
        {
            base.OnShow();

            // Notify anything that cares about the visibility of this panel.
            Deps.EventManager.TriggerUIPanelVisibilityChanged(this);

            // Subscribed before the model null check so the unsubscribe in OnHide always has a
            // matching subscription.
            Deps.EventManager.ResearchCompleted += OnResearchCompleted;

            // Without a model there is no research availability to apply, so refresh and
            // navigation setup are skipped.
            if (automatedContractsManagerPanelModel == null)
            {
                return;
            }

            UpdateSettings();
            UpdateVisibility();
            Deps.InputController.AllowNavigationInGame(firstSelected);
        }

        protected override void OnHide()
        {
            base.OnHide();

            // Notify anything that cares about the visibility of this panel.
            Deps.EventManager.TriggerUIPanelVisibilityChanged(this);

            Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
        }

        /// <summary>
        /// Completed research can unlock more widgets, so values and interactability are refreshed
        /// together.
        /// </summary>
        private void OnResearchCompleted(ResearchItem researchItem)
        {
            UpdateSettings();
            UpdateVisibility();
        }

        /// <summary>
        /// Picks the first usable control in a fixed order: intercity, then freight, then the
        /// reward field. For example, with structural and freight research done but not intercity,
        /// freight is chosen. If none is usable, the base choice is used.
        /// </summary>
        protected override GameObject GetCalculatedFirstSelected()
        {
            if (intercityCheckbox.Interactable)
            {
                return intercityCheckbox.gameObject;
            }
            else if (freightCheckbox.Interactable)
            {
                return freightCheckbox.gameObject;
            }
            else if (minimumRewardCustomInputField.enabled)
            {
                return minimumRewardCustomInputField.gameObject;
            }

            return base.GetCalculatedFirstSelected();
        }

        #endregion Events

        #region Helper methods

        /// <summary>
        /// Each recurrent or freight checkbox needs both the structural research and its own, while
        /// commuter needs only structural. The reward field's component follows the financial
        /// research.
        /// </summary>
        private void UpdateVisibility()
        {
            //Structural Settings
            intercityCheckbox.Interactable = automatedContractsManagerPanelModel.RecurrentICAvailable;
            commuterCheckbox.Interactable = automatedContractsManagerPanelModel.StructuralSettingsAvailable;
            urbanCheckbox.Interactable = automatedContractsManagerPanelModel.RecurrentUrbanAvailable;
            regionalCheckbox.Interactable = automatedContractsManagerPanelModel.RecurrentRegionalAvailable;
            freightCheckbox.Interactable = automatedContractsManagerPanelModel.OneTimeFreightAvailable;

            //Financial Settings
            minimumRewardCustomInputField.enabled = automatedContractsManagerPanelModel.FinancialSettingsAvailable;
        }

        /// <summary>
        /// SetTextWithoutNotify does not raise the input field's change event, so refreshing does
        /// not feed the value back. A missing minimum reward is shown as empty text, which
        /// MinimumRewardFieldChanged maps back to null.
        /// </summary>
        public void UpdateSettings()
        {
            //Structural Settings
            intercityCheckbox.SetIsOnWithoutNotify(contractController.ICEnabled);
            commuterCheckbox.SetIsOnWithoutNotify(contractController.CommuterEnabled);
            urbanCheckbox.SetIsOnWithoutNotify(contractController.UrbanEnabled);
            regionalCheckbox.SetIsOnWithoutNotify(contractController.RegionalEnabled);
            freightCheckbox.SetIsOnWithoutNotify(contractController.FreightEnabled);

            //Financial Settings
            minimumRewardInputField.SetTextWithoutNotify(contractController.MinimumReward.HasValue ? contractController.MinimumReward.Value.ToString() : "");

            //Regional Settings
            if (contractController.MandatoryStation != null)
            {
                mandatoryStationSelector.OnStationSelected(contractController.MandatoryStation, false);
            }
            else
            {
                // With no mandatory station in the controller, any earlier selection is cleared so
                // a stale station is not shown.
                mandatoryStationSelector.ClearSelection();
            }
        }
        #endregion Helper Methods

        #region Callbacks

        /// <summary>
        /// Intercity and commuter are copied unconditionally. Urban, regional and freight are
        /// copied only when their research is available, so a locked checkbox cannot change the
        /// controller.
        /// </summary>
        public void StructuralSettingChanged()
        {
            contractController.ICEnabled = intercityCheckbox.IsOn;
            contractController.CommuterEnabled = commuterCheckbox.IsOn;

            if (automatedContractsManagerPanelModel.RecurrentUrbanAvailable)
                contractController.UrbanEnabled = urbanCheckbox.IsOn;
            if (automatedContractsManagerPanelModel.RecurrentICAvailable)
                contractController.ICEnabled = intercityCheckbox.IsOn;
            if (automatedContractsManagerPanelModel.RecurrentRegionalAvailable)
                contractController.RegionalEnabled = regionalCheckbox.IsOn;
            if (automatedContractsManagerPanelModel.OneTimeFreightAvailable)
                contractController.FreightEnabled = freightCheckbox.IsOn;
        }

        #region Financial Settings Callbacks

        /// <summary>
        /// An empty selection sets the controller's mandatory station to null.
        /// </summary>
        public void MandatoryStationSelected()
        {
            if (mandatoryStationSelector.SelectedStation != null)
            {
                contractController.MandatoryStation = mandatoryStationSelector.SelectedStation;
            }
            else
            {
                contractController.MandatoryStation = null;
            }
        }

        /// <summary>
        /// Empty or whitespace text clears the reward to null, and "500" sets 500. Text that
        /// int.TryParse rejects, such as "12a" or a number beyond int range, leaves the controller
        /// unchanged, and UpdateSettings rewrites the field with the stored value.
        /// </summary>
        public void MinimumRewardFieldChanged()
        {
            if (Utils.StringUtils.IsNullEmptyOrWhiteSpace(minimumRewardInputField.text))
            {
                contractController.MinimumReward = null;
                return;
            }

            int value;
            if (!int.TryParse(minimumRewardInputField.text, out value))
            {
                // The string can't be converted to an integer so don't update.
                UpdateSettings();
                return;
            }

            contractController.MinimumReward = value;
        }

        #endregion Financial Settings Callbacks

        #endregion Callbacks
    }
}
