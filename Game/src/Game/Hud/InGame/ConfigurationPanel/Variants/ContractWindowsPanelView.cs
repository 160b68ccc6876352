/*
 * Shows the contract windows as rows cloned from a hidden template and rebuilds the whole list
 * from the model on init, on show, after an add, when research completes, when expected delays are
 * toggled, and when a row is deleted. Rebuild destroys every child of the row container, updates
 * the empty hint and the add button from the window count and CanAddWindow, and then instantiates
 * and binds one row per window, passing Rebuild as the row's callback. Add sends an upsert command
 * for a new 06:00 to 09:00 window with a fresh GUID and a blank name. The two event subscriptions
 * are held only between OnShow and OnHide.
 */
namespace Game.Hud.InGame.ConfigurationPanel.Variants {
    using System;
    using System.Collections.Generic;
    using Game.Context;
    using Multiplayer.Commands.Game.Contracts;
    using UIElements;
    using UnityEngine;
    using Utils;

    /// <summary>
    /// Configuration panel for editing the level's contract-complete time windows
    /// (up to <see cref="ContractWindowsPanelModel.MaxWindows"/>). Every edit is sent
    /// to the server as a command.
    /// </summary>
    public class ContractWindowsPanelView : ConfigurationPanelView {
        [Header("Contract Windows")]
        [SerializeField]
        private RectTransform rowContainer;
        [SerializeField]
        private ContractWindowRowView rowTemplate;
        [SerializeField]
        private NormalButton addButton;
        [SerializeField]
        private GameObject emptyHint;
        private ContractWindowsPanelModel windowsModel;

        /// <summary>
        /// The as cast leaves windowsModel null for any other model type, and then Rebuild and
        /// OnAddClicked do nothing.
        /// </summary>
        public override void Init(ConfigurationPanelModel model) {
            base.Init(model);
            windowsModel = model as ContractWindowsPanelModel;

            if (rowTemplate != null) {
                rowTemplate.gameObject.SetActive(false); // template stays hidden
            }
            Rebuild();
        }

        /// <summary>
        /// Subscribes on every show; OnHide removes the same two handlers, so show and hide must
        /// stay paired.
        /// </summary>
        protected override void OnShow() {
            base.OnShow();
            // Research or expected-delays changes can change availability
            // while the panel is open, so refresh on both.
            Deps.EventManager.ResearchCompleted += OnResearchCompleted;
            Deps.EventManager.ExpectDelaysEnabledChanged += OnAvailabilityChanged;
            Rebuild();
        }

        protected override void OnHide() {
            base.OnHide();
            Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
            Deps.EventManager.ExpectDelaysEnabledChanged -= OnAvailabilityChanged;
        }

        private void OnResearchCompleted(ResearchController.ResearchItem researchItem) {
            Rebuild();
        }

        private void OnAvailabilityChanged() {
            Rebuild();
        }

        /// <summary>
        /// The default window is 3 hours long, above the row's one-hour minimum, so its steppers
        /// start out usable.
        /// </summary>
        public void OnAddClicked() {
            if (windowsModel == null || !windowsModel.CanAddWindow) {
                return;
            }
            Ctx.Deps.CommandController.SendCommand(new UpsertContractWindowCommand {
                Uuid = Guid.NewGuid().ToString(),
                Name = "",
                StartTicks = TimeSpan.FromHours(6).Ticks,
                EndTicks = TimeSpan.FromHours(9).Ticks
            });
            Rebuild();
        }

        private void Rebuild() {
            if (windowsModel == null) {
                return;
            }

            if (rowContainer != null) {
                // Walks the children from last to first and destroys each one, so no row from the
                // previous build is kept.
                for (int i = rowContainer.childCount - 1; i >= 0; i--) {
                    Destroy(rowContainer.GetChild(i).gameObject);
                }
            }

            IReadOnlyList<Game.Contract.ContractWindow> windows = windowsModel.Windows;
            // A null list counts as zero windows, which shows the empty hint.
            int count = windows?.Count ?? 0;

            // The hint and the add button are updated before the early return below, so they
            // reflect the model even when rows cannot be built.
            if (emptyHint != null) {
                emptyHint.SetActive(count == 0);
            }
            // Hide the add button when no more windows can be added.
            if (addButton != null) {
                addButton.gameObject.SetActiveWithCheck(windowsModel.CanAddWindow);
            }

            if (windows == null || rowTemplate == null || rowContainer == null) {
                return;
            }
            for (int i = 0; i < count; i++) {
                Game.Contract.ContractWindow w = windows[i];
                ContractWindowRowView row = Instantiate(rowTemplate, rowContainer);
                row.gameObject.SetActive(true);
                // Each row gets the window's id, name and times plus Rebuild as its list-changed
                // callback.
                row.Bind(w.Uuid, w.Name, w.Start, w.End, Rebuild);
            }
        }
    }
}
