/*
 * Network command that puts a player into the editor for an offered or active contract. For an
 * offered contract that nobody else is editing, Run first refreshes the schedule. A custom
 * blueprint (BlueprintOffice set) is shifted to start at the next whole game minute, and any other
 * offered contract has each leg recalculated. In multiplayer the contract is then recorded as
 * edited by the commander. Only the issuing player opens a focus view: the blueprint editor, the
 * offered-contract view, or the active-contract view at ContractLeg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building.SchedulerOffice;
using Game.Building.SchedulerOffice.FocusView;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Schedule;
using Game.Time;
using Mirror;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("joinContractEditing")]
public class JoinContractEditingCommand : AbstractCommand
{
    public Contract Contract;
    public ContractLeg ContractLeg;
    public SchedulerOffice BlueprintOffice;
    /// <summary>
    /// When true, closing the offered or active view reopens the contracts menu at this contract.
    /// The blueprint editor ignores it and reopens the office configuration instead.
    /// </summary>
    public bool ShowContractInList;

    /// <summary>
    /// A non-null office marks the contract as a custom blueprint, and it is also the office the
    /// editor returns to on close.
    /// </summary>
    private bool IsCustomContractBlueprint => BlueprintOffice != null;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Contract);
        writer.WriteContractLegReference(ContractLeg);
        writer.WriteModelObjectRef(BlueprintOffice);
        writer.WriteBool(ShowContractInList);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadContractReference();
        ContractLeg = reader.ReadContractLegReference();
        BlueprintOffice = reader.ReadModelObjectRef<SchedulerOffice>();
        ShowContractInList = reader.ReadBool();
    }

    public override bool Validate()
    {
        return Contract?.Status == ContractStatus.OFFERED || (Contract?.IsActive ?? false);
    }

    public override void Run()
    {
        // If another player is already editing the offered contract, its schedule is left as it
        // is.
        if (Contract.Status == ContractStatus.OFFERED && !Ctx.Deps.ContractController.IsCurrentlyEdited(Contract))
        {
            if (IsCustomContractBlueprint)
            {
                Contract.ShiftScheduleTo(TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime));
            }
            else
            {
                RecalculateSchedule();
            }
        }

        if (Ctx.Deps.NetworkClientController.IsMultiplayer())
        {
            Commander.EditedContract = Contract;
            Commander.PlayerContext = PlayerContext.Scheduling;
        }

        if (!IsLocalCommander)
        {
            return;
        }

        Action onCloseCallback = ShowContractInList ? () => Ctx.Deps.MenuController.ShowContracts(Contract) : null;

        if (Contract.Status == ContractStatus.OFFERED)
        {
            if (IsCustomContractBlueprint)
            {
                EditorContractFocusView editorContractFocusView = new(Contract.OwningStation)
                {
                    OnCloseCallback = () =>
                    {
                        // The office configuration is reopened through a coroutine started on the
                        // game controller.
                        Ctx.Deps.GameController.StartCoroutine(
                            SchedulerOfficeConfigurationPlaceable.ReopenConfigurationLate(BlueprintOffice));
                    }
                };
                Ctx.Deps.FocusViewController.ShowView(editorContractFocusView, Contract);
            }
            else
            {
                Ctx.Deps.FocusViewController.ShowView(new OfferedContractFocusView { OnCloseCallback = onCloseCallback },
                    Contract);
            }
        }
        else
        {
            Ctx.Deps.FocusViewController.ShowView(new ActiveContractFocusView(ContractLeg) { OnCloseCallback = onCloseCallback },
                Contract);
        }
    }

    /// <summary>
    /// For each leg, picks the waypoints to route through, lets the contract controller rebuild the
    /// schedule, then recomputes the leg's reward. Custom contracts pass null waypoints. Other
    /// contracts use the leg's current waypoints, or the stored preset when the schedule has no
    /// waypoint visits yet. Example: a leg whose schedule holds two waypoint visits keeps its own
    /// waypoints, while a leg with zero gets the preset.
    /// </summary>
    private void RecalculateSchedule()
    {
        foreach (ContractLeg contractLeg in Contract.Legs)
        {
            int existingWaypointsCount =
                contractLeg.Schedule.Count(visit => visit.RoutingRole == StationVisit.ERoutingRole.Waypoint);

            List<StationVisit> waypoints = Contract.IsCustom
                ? null
                : existingWaypointsCount == 0
                    ? Ctx.Deps.ContractController.GetWaypointsPreset(contractLeg)
                    : contractLeg.Waypoints;
            Ctx.Deps.ContractController.RecalculateSchedule(contractLeg, waypoints);
            contractLeg.RecalculateReward();
        }
    }

    public override string ToString()
    {
        return $"{typeof(JoinContractEditingCommand)} contract = {Contract} contractLeg = {ContractLeg}";
    }
}
