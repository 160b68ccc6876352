/*
 * Network command that removes one station visit from a contract leg, regenerates that leg's
 * waypoints, and refreshes the contract editor if it is open. The visit is identified by its leg,
 * its index in the leg's schedule, and its station rather than sent as an object. Validate fails
 * whenever these no longer point at a matching visit.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using Game.Schedule;
using Mirror;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("removeVisit")]
public class RemoveVisitCommand : AbstractCommand
{
    public ContractLeg ContractLeg;
    /// <summary>
    /// Index and station are set together by the VisitToRemove setter, and they are what gets sent
    /// over the network.
    /// </summary>
    private int waypointIndex;
    private Station station;
    
    public StationVisit VisitToRemove
    {
        // a StationVisit is unique only within its schedule but two schedules can have same values...
        // knowing index (station is checked for security)
        get
        {
            // Resolves to null when the leg is missing, the index is out of range, or the visit at
            // that index is at a different station, for example after the schedule changed on this
            // peer.
            if (ContractLeg == null || waypointIndex < 0 || waypointIndex >= ContractLeg.Schedule.Count ||
                ContractLeg.Schedule[waypointIndex].Station != station)
            {
                return null;
            }

            return ContractLeg.Schedule[waypointIndex];
        }
        set
        {
            // The setter reads ContractLeg, so ContractLeg must be assigned first. A visit not in
            // the schedule stores index -1, which later resolves to null.
            waypointIndex = ContractLeg.Schedule.IndexOf(value);
            station = value.Station;
        }
    }

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractLegReference(ContractLeg);
        writer.WriteInt(waypointIndex);
        writer.WriteStation(station);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        ContractLeg = reader.ReadContractLegReference();
        waypointIndex = reader.ReadInt();
        station = reader.ReadStation();
    }

    public override bool Validate()
    {
        return VisitToRemove != null;
    }

    public override void Run()
    {
        Contract contract = ContractLeg.Contract;
        
        ContractLeg.Schedule.Remove(VisitToRemove);
        contract.GenerateWaypointsForBlueprint(ContractLeg);

        EditorContractFocusView view = Ctx.Deps.FocusViewController.GetView<EditorContractFocusView>();
        if (view == null)
        {
            return;
        }

        Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractFocusBottomBarPlaceable>().SingleOrDefault(placeable => placeable.Contract == ContractLeg.Contract)?.Refresh();
        // The issuing player, and anyone already viewing this leg, has the leg redrawn.
        if (IsLocalCommander || view.DisplayedLeg == ContractLeg)
        {
            view.ShowLeg(ContractLeg);
        }
    }
}
