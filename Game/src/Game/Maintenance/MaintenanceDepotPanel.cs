/*
 * Shows one maintenance depot in a UI panel. Initialize stores the depot and draws the panel.
 * While enabled, the panel redraws on every service-loco roster change. Each redraw writes the
 * global service-loco count and the billed upkeep, then rebuilds one row per capacity slot: parked
 * locos first, with sell and dispatch callbacks, then empty buy rows. The row handlers only send
 * commands through the command controller and never edit the rows themselves.
 */
using System.Collections.Generic;
using Game.Context;
using static Game.Score.Wallet;
using Game.Train;
using Multiplayer.Commands.Game;
using UnityEngine;
using Utils;

namespace Game.Maintenance
{
    public class MaintenanceDepotPanel : MonoBehaviour
    {
        [Header("Depot Overview")]
        [SerializeField] private TMPro.TextMeshProUGUI stablingText;
        [SerializeField] private TMPro.TextMeshProUGUI upkeepText;

        [Header("Locomotives")]
        [SerializeField] private Transform locoRowContainer;
        [SerializeField] private LocoRowView locoRowPrefab;

        private MaintenanceDepot depot;
        /// <summary>
        /// Rows are created and owned by this panel; each roster rebuild destroys all of them and
        /// clears the list before making new ones.
        /// </summary>
        private readonly List<LocoRowView> rows = new List<LocoRowView>();

        public void Initialize(MaintenanceDepot depot)
        {
            this.depot = depot;
            Refresh();
        }

        private void OnEnable()
        {
            // Paired with the removal in OnDisable, so a disabled or destroyed panel keeps no
            // handler on the event manager.
            Ctx.Deps.EventManager.ServiceLocoRosterChanged += OnServiceLocoRosterChanged;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.ServiceLocoRosterChanged -= OnServiceLocoRosterChanged;
        }

        /// <summary>
        /// The changed depot is ignored, so a roster change at any depot redraws this panel.
        /// </summary>
        private void OnServiceLocoRosterChanged(MaintenanceDepot changedDepot)
        {
            Refresh();
        }

        public void Refresh()
        {
            // Refresh is public and can run before Initialize; until a depot is set it draws
            // nothing.
            if (depot == null) return;

            RefreshOverview();
            RefreshRoster();
        }

        private void RefreshOverview()
        {
            if (stablingText != null)
                stablingText.text = MaintenanceDepot.GetGlobalServiceLocoCount().ToString();

            MaintenanceBalanceProfile profile = Ctx.Deps.MaintenanceBalanceProfile;
            int globalCount = LocoUpkeepCalculator.GetGlobalLocoCount();
            // Without a balance profile the billed upkeep is 0, and the upkeep text shows a dash
            // because only positive amounts are formatted as money.
            int billedPerSecond = profile != null
                ? LocoUpkeepCalculator.CalculateBilledUpkeep(globalCount, profile)
                : 0;
            if (upkeepText != null)
                upkeepText.text = billedPerSecond > 0 ? billedPerSecond.Money() : "—";
        }

        private void RefreshRoster()
        {
            // With no container the old rows are not destroyed either, so the list keeps its
            // previous entries.
            if (locoRowContainer == null) return;

            // Destroy any existing rows
            foreach (LocoRowView row in rows)
            {
                if (row == null) continue;
                // Destroy is deferred to the end of the frame in play mode; outside play mode the
                // object is removed at once with DestroyImmediate.
                if (Application.isPlaying)
                    Destroy(row.gameObject);
                else
                    DestroyImmediate(row.gameObject);
            }
            rows.Clear();

            List<Train.Train> stabled = depot.GetParkedServiceLocos();
            int capacity = depot.Capacity;

            // Dispatch is allowed only when the outlet is unclaimed.
            bool dispatchAllowed = depot.Outlet != null &&
                                   depot.Outlet.AllocationState == Railroad.Node.State.Free;

            MaintenanceBalanceProfile priceProfile = Ctx.Deps.MaintenanceBalanceProfile;
            // When no profile is set, the purchase price falls back to 25000.
            int purchasePrice = priceProfile != null
                ? LocoUpkeepCalculator.GetLocoPurchasePrice(LocoUpkeepCalculator.GetGlobalLocoCount(), priceProfile)
                : 25000;

            int? freeAllowance = Ctx.Deps.LevelController?.StartSettings?.FreeServiceLocoAllowance;
            // A missing allowance counts as 0. A positive allowance or a price of 0 or less makes
            // the next loco count as affordable, and its tooltip then leaves out the price.
            bool freeAllocationPending = freeAllowance.GetValueOrDefault() > 0 || purchasePrice <= 0;
            bool canAffordNextLoco = freeAllocationPending || Ctx.Deps.GameControllers.Wallet.CanAfford(new BalanceChange(-purchasePrice));

            // Occupied rows + empty "Buy" rows for remaining capacity
            for (int i = 0; i < capacity; i++)
            {
                LocoRowView row = Instantiate(locoRowPrefab, locoRowContainer);

                if (i < stabled.Count)
                {
                    Train.Train loco = stabled[i];
                    row.Bind(loco.Uuid, loco.ReportingNumber, OnSellLoco, OnDispatchLoco);
                    // All loco rows share one dispatch flag, taken from the depot outlet's
                    // allocation state.
                    row.SetDispatchInteractable(dispatchAllowed);
                }
                else
                {
                    string buyLabel = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "maintenance_depot_buy_loco").GetLocalizedString();
                    string buyTooltip;
                    if (freeAllocationPending)
                    {
                        buyTooltip = buyLabel;
                    }
                    else
                    {
                        // The tooltip is built as the buy label plus price, then optionally the
                        // next loco's upkeep per cycle, then an insufficient-funds note.
                        buyTooltip = buyLabel + "  " + purchasePrice.Money();

                        // Show incremental upkeep as a preview of the next unit's slice.
                        int nextUpkeep = priceProfile != null
                            ? LocoUpkeepCalculator.CalculateNextLocoBilledUpkeep(
                                  LocoUpkeepCalculator.GetGlobalLocoCount(), priceProfile)
                            : 0;
                        if (nextUpkeep > 0)
                        {
                            string perCycle = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "slash_cycle").GetLocalizedString();
                            buyTooltip = buyTooltip + "  + " + nextUpkeep.Money() + " " + perCycle;
                        }

                        if (!canAffordNextLoco)
                        {
                            string insufficientFunds = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "buy_insufficient_funds").GetLocalizedString();
                            buyTooltip = buyTooltip + "  (" + insufficientFunds + ")";
                        }
                    }

                    // The buy button is enabled only when the loco is affordable and the
                    // construction gate reports the depot operational; otherwise the tooltip is
                    // still bound.
                    row.BindEmpty(buyTooltip, canAffordNextLoco && Building.ConstructionGate.IsOperational(depot), OnBuyLocoClicked);
                }

                rows.Add(row);
            }

        }

        /// <summary>
        /// Each command carries this panel's depot, so Initialize must have run before any row is
        /// clicked.
        /// </summary>
        private void OnSellLoco(string trainUuid)
        {
            Ctx.Deps.CommandController.SendCommand(new SellServiceLocoCommand
            {
                Depot = depot,
                TrainUuid = trainUuid,
            });
        }

        private void OnDispatchLoco(string trainUuid)
        {
            Ctx.Deps.CommandController.SendCommand(new DispatchServiceLocoCommand
            {
                Depot = depot,
                TrainUuid = trainUuid,
            });
        }

        private void OnBuyLocoClicked()
        {
            Ctx.Deps.CommandController.SendCommand(new BuyServiceLocoCommand
            {
                Depot = depot,
            });
        }
    }
}
