/*
 * Backs the scheduler office configuration view. It exposes how many contract slots research
 * allows, whether slots are shown, and the office's contract list, and it handles add, edit and
 * delete clicks for each slot. Adding builds a custom commuter contract with one leg and a first
 * visit at the office's station. It then opens the contract editor, and when the editor closes
 * without a rejection it registers the contract and places it in the matching slot of the office's
 * offered-contracts placeable. Adding and editing both reopen this configuration view one frame
 * after the editor closes. Deleting rejects the slot's contract.
 */
namespace Game.Building.SchedulerOffice.FocusView;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Contract;
using FocusViews;
using Office.FocusView;
using Schedule;
using UnityEngine;
using static Context.Ctx;
using static Time.TimeController;
using Button = UnityEngine.UI.Button;

public class SchedulerOfficeConfigurationPlaceable
    : ContractOfficeConfigurationPlaceable {
    protected override ResearchController.ResearchType ContractsFor =>
        ResearchController.ResearchType.Green;

    protected override bool RequiresContractIconsPlaceable => false;

    /// <summary>
    /// The slot count is the researched value of OfferedContracts, so it grows as that research
    /// advances.
    /// </summary>
    public int AvailableContractSlots => Deps.ResearchController.ResearchedValue(
        ResearchController.Research.OfferedContracts);

    /// <summary>
    /// Slots are shown only once the office has a station to offer contracts from.
    /// </summary>
    public bool ShowContractSlots => OfficeStation != null;

    public List<Contract> Contracts => office.Contracts;

    public SchedulerOfficeConfigurationPlaceable(SchedulerOffice schedulerOffice) :
        base(schedulerOffice,
            "Assets/Prefabs/Building/SchedulerOffice/Scheduler Office Configuration View.prefab"
        ) { }

    // ReSharper disable once UnusedMember.Global
    public void AddContractClicked(int slot) {
        // The new contract is flagged custom, gets a fresh random reporting number and commuter
        // type with that type's default max speed, and awards 1 primary research point.
        Contract contract = new(
            null,
            null,
            TrainType.COMMUTER,
            Context.Ctx.Deps.TrainRepository.GetRandomReportingNumber(),
            true,
            TimeSpan.FromHours(1),
            1,
            null,
            null
        ) {
            PrimaryResearchAward = 1,
            MaxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType.COMMUTER),
            IsCustom = true,
        };
        // The single leg reuses the contract's number and has zero intermission. It must be added
        // before AddFirstVisit, which works on Legs[0].
        ContractLeg leg = new(null,
            contract.ContractNumber,
            contract,
            ReuseMode.ARRIVE_EXIT,
            null,
            null,
            null,
            intermission: TimeSpan.Zero,
            false);
        contract.Legs.Add(leg);
        // Defaults come from the scoring model of the level currently loaded.
        Context.Ctx.Deps.ContractController.ApplyModeDefaults(
            Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel,
            contract);
        AddFirstVisit(contract);
        // The offered-contracts placeable is matched by office and looked up now, so the close
        // callback slots the contract into this office's list.
        var offeredContracts = Context.Ctx.Deps.PlaceableController
            .GetPlaceablesOfType<SchedulerOfficeOfferedContractsPlaceable>()
            .FirstOrDefault(placeable =>placeable.Office == office);
        EditorContractFocusView focusView = new(office.Station) {
            OnCloseCallback = () =>{
                // Contracts that were rejected in the editor are neither registered nor slotted.
                // The cast with ?. skips AddContract when the controller is not the concrete
                // ContractController.
                if (contract.Status != ContractStatus.REJECTED) {
                    (Context.Ctx.Deps.ContractController as ContractController)?.AddContract(
                        contract);
                    offeredContracts.AssignCustomContract(contract, slot);
                }

                // The view is reopened through a coroutine so that it appears one frame later.
                Context.Ctx.Deps.GameController.StartCoroutine(
                    ReopenConfigurationLate());
            },
        };
        Context.Ctx.Deps.FocusViewController.ShowView(focusView, contract);
    }

    public void EditContractClicked(int slot) {
        Contract contract = Contracts[slot];
        // Before editing, the schedule is moved to the current game time passed through
        // CeilToNextMinute.
        contract.ShiftScheduleTo(
            CeilToNextMinute(Context.Ctx.Deps.GameControllers.TimeController.CurrentTime));
        EditorContractFocusView focusView = new(office.Station) {
            OnCloseCallback = () =>
                Context.Ctx.Deps.GameController.StartCoroutine(
                    ReopenConfigurationLate()),
        };
        Context.Ctx.Deps.FocusViewController.ShowView(focusView, contract);
    }

    public void DeleteContractClicked(int slot) {
        // Rejection is what empties the slot, through the offered-contracts placeable's rejection
        // handler.
        Context.Ctx.Deps.ContractController.Reject(Contracts[slot]);
    }

    /// <summary>
    /// Static variant for callers that hold only the office. It waits one frame, then shows a new
    /// configuration view for that office.
    /// </summary>
    public static IEnumerator ReopenConfigurationLate(SchedulerOffice schedulerOffice) {
        yield return null;
        Context.Ctx.Deps.FocusViewController.ShowView(
            new SchedulerOfficeConfigurationFocusView(),
            schedulerOffice);
    }

    private IEnumerator ReopenConfigurationLate() {
        yield return null;
        Context.Ctx.Deps.FocusViewController.ShowView(
            new SchedulerOfficeConfigurationFocusView(),
            (SchedulerOffice)office);
    }

    /// <summary>
    /// Builds the first stop of leg 0: a Contracted visit at the office's station starting at the
    /// current game time.
    /// </summary>
    private void AddFirstVisit(Contract contract) {
        var now = Context.Ctx.Deps.GameControllers.TimeController.CurrentTime;
        StationVisit firstVisit = new(now,
            office.Station,
            null) {
            RoutingRole = StationVisit.ERoutingRole.Contracted,
        };
        // So that the train doesn't leave the station instantly after departure of the previous train
        if (contract.TrainType is TrainType.URBAN or TrainType.COMMUTER) {
            // Example: with now at 08:00 the visit ends at 08:01. Contracts created by
            // AddContractClicked are always commuter, so they always get this minute.
            firstVisit.To = now.Add(TimeSpan.FromMinutes(1));
        }
        
        // After the visit is added, the origin and destination and the legs are corrected, then
        // the schedule is recalculated from the leg's waypoints, and the reward is computed last
        // from that schedule.
        contract.Legs[0].Schedule.Add(firstVisit);
        contract.CorrectOriginMandatoryDestinationAfterModification(0);
        contract.CorrectLegsAfterModification();
        Context.Ctx.Deps.ContractController.RecalculateSchedule(contract.Legs[0],
            contract.Legs[0].Waypoints);
        contract.Legs[0].RecalculateReward();
    }
}
