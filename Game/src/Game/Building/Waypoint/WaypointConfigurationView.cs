/*
 * The Unity UI view for a WaypointConfigurationPlaceable. SetPlaceable must run first: it binds
 * the node configuration, name field and color selector to the placeable and builds the
 * cancel-contracts section. User edits go back through the placeable, which sends rename and color
 * commands. While the component is enabled, station color events refresh the selector and contract
 * accept or reject events rebuild the cancel section. That section switches between a summary and
 * a confirmation row, shows the total reject penalty in both, and is hidden when no related
 * rejectable contracts exist.
 */
#nullable enable

using System;
using System.Linq;
using Game.Contract;
using Game.FocusViews.Placeables.Configuration;
using Game.FocusViews.Placeables.Stations;
using Game.Placeables.Items;
using UIElements;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace Game.Building.Waypoint {
    /// <summary>
    /// Shows node configuration and station color selector for waypoints.
    /// </summary>
    public class WaypointConfigurationView : MovableBoardPlaceable {
        /// <summary>
        /// The node view, name field and color selector are dereferenced with !, so they must be
        /// assigned. The cancel-section fields are null-checked one by one and may be left empty.
        /// </summary>
        [SerializeField] private NodeConfigurationView? nodeConfigurationView;
        [SerializeField] private CustomInputField? nameInputField;

        [SerializeField] private StationColorSelector? stationColorSelector;

        [SerializeField] private RectTransform? cancelContractsSection;
        [SerializeField] private RectTransform? cancelContent;
        [SerializeField] private TMPro.TextMeshProUGUI? cancelContractsLabel;
        [SerializeField] private TMPro.TextMeshProUGUI? cancelBreakdownLabel;
        [SerializeField] private TMPro.TextMeshProUGUI? cancelPriceLabel;
        [SerializeField] private RectTransform? cancelConfirmRow;
        [SerializeField] private TMPro.TextMeshProUGUI? cancelConfirmPriceLabel;

        /// <summary>
        /// Null until SetPlaceable runs, and most handlers return early while it is null.
        /// </summary>
        private WaypointConfigurationPlaceable? waypointConfigurationPlaceable;

        private Utils.CachedLocalizedString? cancelSummaryTemplate;

        /// <summary>
        /// Created on first access with the UI table key and reused after that.
        /// </summary>
        private Utils.CachedLocalizedString CancelSummaryTemplate =>
            this.cancelSummaryTemplate ??= new(
                Context.Ctx.Deps.LocalizationController.UiTableReference,
                "waypoint_cancel_contracts_summary"
            );

        /// <summary>
        /// These subscriptions match OnDisable one for one, so a disabled view receives no events.
        /// The two contract events go to the two OnContractsChanged overloads.
        /// </summary>
        private void OnEnable() {
            Context.Ctx.Deps.EventManager.StationColorChanged += this.UpdateSelectedColor;
            Context.Ctx.Deps.EventManager.ContractRejected += this.OnContractsChanged;
            Context.Ctx.Deps.EventManager.ContractAccepted += this.OnContractsChanged;
        }

        private void OnDisable() {
            Context.Ctx.Deps.EventManager.StationColorChanged -= this.UpdateSelectedColor;
            Context.Ctx.Deps.EventManager.ContractRejected -= this.OnContractsChanged;
            Context.Ctx.Deps.EventManager.ContractAccepted -= this.OnContractsChanged;
        }

        public override void SetPlaceable(Game.Placeables.IPlaceable placeable) {
            base.SetPlaceable(placeable);
            // The cast throws InvalidCastException if a different placeable type is passed.
            this.waypointConfigurationPlaceable = (WaypointConfigurationPlaceable)placeable;
            this.nodeConfigurationView!.SetNode(this.waypointConfigurationPlaceable.Waypoint);
            this.nameInputField!.InputField.text = this.waypointConfigurationPlaceable.WaypointName;
            this.stationColorSelector!.SetupColorOptions(
                this.waypointConfigurationPlaceable.StationColorIndex,
                this.OnColorSelected
            );
            // Runs last because it reads the related contracts from the placeable stored above.
            this.RefreshCancelSection();
        }

        public void OnNameEditEnded() {
            if (this.waypointConfigurationPlaceable == null) {
                return;
            }
            // Unchanged text needs no rename. If the placeable rejects the name, the field reverts
            // to the current name; if it accepts, the field keeps the text as typed, untrimmed.
            if (this.nameInputField!.InputField.text == this.waypointConfigurationPlaceable.WaypointName) {
                return;
            }
            if (!this.waypointConfigurationPlaceable.RenameWaypoint(this.nameInputField.InputField.text)) {
                this.nameInputField.InputField.text = this.waypointConfigurationPlaceable.WaypointName;
            }
        }

        public void OnCancelContractsClicked() {
            if (this.waypointConfigurationPlaceable == null) {
                return;
            }
            // The first click only switches to the confirmation row. Contracts are rejected in
            // OnCancelConfirmYes.
            this.ShowConfirm(true);
        }

        public void OnCancelConfirmYes() {
            if (this.waypointConfigurationPlaceable == null) {
                return;
            }
            // After rejecting, the section is rebuilt: it hides when no related contracts remain
            // and otherwise returns to the summary.
            this.waypointConfigurationPlaceable.CancelRelatedContracts();
            this.RefreshCancelSection();
        }

        public void OnCancelConfirmNo() {
            this.ShowConfirm(false);
        }

        private void ShowConfirm(bool confirming) {
            // The content and the confirmation row are shown one at a time, and each is toggled
            // only if it is assigned.
            if (this.cancelContent != null) {
                this.cancelContent.gameObject.SetActive(!confirming);
            }
            if (this.cancelConfirmRow != null) {
                this.cancelConfirmRow.gameObject.SetActive(confirming);
            }
        }

        private void RefreshCancelSection() {
            if (this.cancelContractsSection == null) {
                return;
            }
            if (this.waypointConfigurationPlaceable == null) {
                this.cancelContractsSection.gameObject.SetActive(false);
                return;
            }

            var relatedContracts = this.waypointConfigurationPlaceable.RelatedContracts;
            // With no related rejectable contracts there is nothing to cancel, so the whole
            // section is hidden.
            if (relatedContracts.Count == 0) {
                this.cancelContractsSection.gameObject.SetActive(false);
                return;
            }

            // The offered and active counts become the breakdown arguments, so 2 offered and 1
            // active give {2, 1}. Contracts that are neither still add to totalCost.
            var offeredCount = relatedContracts.Count(c => c.IsOffered);
            var activeCount = relatedContracts.Count(c => c.IsActive);
            var totalCost = WaypointConfigurationPlaceable.RelatedContractsCost(relatedContracts);

            if (this.cancelContractsLabel != null) {
                // The summary template is filled through a callback that writes the result into
                // the label.
                this.CancelSummaryTemplate.FillLocalizedString(s => this.cancelContractsLabel.text = s);
            }

            if (this.cancelBreakdownLabel != null) {
                // The component is enabled only around RefreshString so the new arguments are
                // applied, then it is disabled again between refreshes.
                var component = this.cancelBreakdownLabel.GetComponent<LocalizeStringEvent>();
                if (component != null) {
                    component.StringReference.Arguments = new object[] { offeredCount, activeCount };
                    component.enabled = true;
                    component.RefreshString();
                    component.enabled = false;
                }
            }

            // The same formatted total appears in both the summary and the confirmation row.
            var priceText = Utils.StringUtils.Money(totalCost);
            if (this.cancelPriceLabel != null) {
                this.cancelPriceLabel.text = priceText;
            }
            if (this.cancelConfirmPriceLabel != null) {
                this.cancelConfirmPriceLabel.text = priceText;
            }

            this.cancelContractsSection.gameObject.SetActive(true);
            // Every refresh goes back to the summary, so an open confirmation closes whenever the
            // contracts change.
            this.ShowConfirm(false);
        }

        /// <summary>
        /// The two overloads exist because the subscribed contract events carry different
        /// arguments. Both simply rebuild the cancel section.
        /// </summary>
        private void OnContractsChanged(Game.Contract.Contract contract) {
            this.RefreshCancelSection();
        }

        private void OnContractsChanged(Game.Contract.Contract contract, ContractStatus oldStatus) {
            this.RefreshCancelSection();
        }

        private void UpdateSelectedColor() {
            if (this.waypointConfigurationPlaceable == null) {
                return;
            }
            // Moves the selector to the station's current color index when a station color change
            // is reported.
            this.stationColorSelector!.SelectColor(this.waypointConfigurationPlaceable.StationColorIndex);
        }

        private void OnColorSelected(int selectedStationColorIndex) {
            // Selecting a color only sends a command through the placeable and changes nothing in
            // the view directly.
            this.waypointConfigurationPlaceable!.SetWaypointColor(selectedStationColorIndex);
        }
    }
}
