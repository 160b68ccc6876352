/*
 * Holds the custom contracts offered by one scheduler office, one per slot index. It never
 * generates contracts: slots are filled only through AssignCustomContract, which also creates the
 * slot's icon. Rejecting a slotted contract empties its slot and removes its icon, and saving goes
 * through a dedicated serializable state type.
 */
namespace Game.Building.SchedulerOffice;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Contract;
using Office;
using Placeables;
using UnityEngine.AddressableAssets;
using static Context.Ctx;
using Object = UnityEngine.Object;

public class SchedulerOfficeOfferedContractsPlaceable : OfferedContractsPlaceable {
    /// <summary>
    /// The Uuid suffix keeps each office's icons in their own group.
    /// </summary>
    protected override string IconGroup => "SchedulerOffice#" + Uuid;

    /// <summary>
    /// The cap is the contract controller's maximum for generated green contracts.
    /// </summary>
    public override int MaxContractsNumber =>
        Deps.ContractController.maxGeneratedGreenContracts;

    public SchedulerOfficeOfferedContractsPlaceable(string uuid,
                                                    SchedulerOfficePlaceable
                                                        schedulerOfficePlaceable,
                                                    List<Contract> contracts = null) : base(
        uuid, schedulerOfficePlaceable, contracts) { }

    protected override void OnContractAccepted(Contract contract) {
        // An accepted contract is not expected to be slotted already; finding it here is only
        // logged as an error.
        Contract existingContract =
            contracts.FirstOrDefault(slottedContract =>slottedContract == contract);
        if (existingContract != null) {
            UnityEngine.Debug.LogError("Unexpected");
        }
    }

    protected override void OnContractRejected(Contract contract,
                                               ContractStatus oldstatus) {
        // Contracts that were never slotted here are ignored.
        if (!contracts.Contains(contract)) {
            return;
        }

        // The slot is set to null rather than removed, so the other contracts keep their slot
        // indices.
        contracts[contracts.IndexOf(contract)] = null;
        OnContractIconRemoved(contract);
    }

    /// <summary>
    /// The slot is filled synchronously, before the icon is created asynchronously.
    /// </summary>
    public async void AssignCustomContract(Contract contract, int slot) {
        contracts[slot] = contract;
        await CreateOfferedContractIcon(contract);
    }

    /// <summary>
    /// No contract is generated automatically for this office.
    /// </summary>
    protected override Task<Contract> GenerateContract() {
        return null;
    }

    public override SavedPlaceableState GetSavedState() {
        return new SavedSchedulerOfficeOfferedContractsPlaceable(this);
    }


    [Serializable]
    public class SavedSchedulerOfficeOfferedContractsPlaceable
        : SavedOfferedContractsPlaceable {
        private SavedSchedulerOfficeOfferedContractsPlaceable() { }

        public SavedSchedulerOfficeOfferedContractsPlaceable(
            SchedulerOfficeOfferedContractsPlaceable schedulerOfficeOfferedContractsPlaceable) :
            base(schedulerOfficeOfferedContractsPlaceable) { }
    }
}
