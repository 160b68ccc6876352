/*
 * Icon for a custom contract. Hovering recomputes leg rewards on a copy of the contract moved to
 * start at the next whole minute. Clicking registers such a copy as a new contract and opens the
 * offered-contract focus view on it.
 */
using System.Linq;
using Game.Building.SchedulerOffice;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.GameIcons.OfferedContract;
using Game.Time;
using UnityEngine;
using Utils;

namespace Game.GameIcons.CustomContract {
    public class CustomContractIconPlaceable : AbstractContractIconPlaceable {
        public CustomContractIconPlaceable(string uuid, Contract.Contract contract, Vector3 placingPosition, string groupId) : base(uuid, contract, placingPosition, groupId, "Placeables/Game Icons/Custom Contract Icon.prefab") { }

        /// <summary>
        /// LINQ Single throws unless exactly one scheduler office holds this contract, and the
        /// office is searched again on each read.
        /// </summary>
        public SchedulerOffice Office => Ctx.Deps.PlaceableController.GetPlaceablesOfType<SchedulerOfficePlaceable>().Single(o => o.Office.Contracts.Contains(Contract)).Office;

        protected override void RecalculateOnPointerEnter() {
            base.RecalculateOnPointerEnter();
            // Works on a clone so the icon's own contract keeps its schedule and rewards.
            Contract.Contract reoffered = Ctx.Deps.ContractController.CloneContract(Contract);
            reoffered.ShiftScheduleTo(Ctx.Deps.GameControllers.TimeController.CurrentTime.CeilToNextMinute());
            foreach (ContractLeg leg in reoffered.Legs) leg.RecalculateReward();
        }

        protected override void RecalculateOnPointerClick() {
            base.RecalculateOnPointerClick();
            // The clone is added to the ContractController before its schedule is shifted; the
            // focus view then opens on that clone, not on the icon's contract.
            Contract.Contract custom = Ctx.Deps.ContractController.CloneContract(Contract);
            Ctx.Deps.ContractController.AddContract(custom);
            custom.ShiftScheduleTo(Ctx.Deps.GameControllers.TimeController.CurrentTime.CeilToNextMinute());
            Ctx.Deps.FocusViewController.ShowView(new OfferedContractFocusView(), custom);
        }
    }
}
