/*
 * Inserts a waypoint station after a given visit of a contract leg. The visit after which it goes
 * is sent as a saved copy and matched back to the leg's live visit by station and times. Run
 * delegates the insert to the leg and then refreshes an open offered-contract view, moving it to
 * this leg for the local commander or when that leg is already shown.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Utils.Extensions;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("addWaypoint")]
public class AddWaypointCommand : AbstractCommand
{
    public ContractLeg ContractLeg;
    public StationVisit After;
    public Station AddedWaypoint;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractLegReference(ContractLeg);
        // After is wrapped unconditionally, so the sender must set it.
        writer.WriteSavedStationVisits(new List<StationVisit.SavedStationVisit>() { new(After) });
        writer.WriteStation(AddedWaypoint);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        ContractLeg = reader.ReadContractLegReference();
        After = reader.ReadSavedStationVisits().First().Load();
        // Becomes null when the leg is unresolved or no visit matches, which makes Validate reject
        // the command.
        After = ContractLeg?.Schedule.SingleOrDefault(v => v.Station.Equals(After.Station) && v.From.Equals(After.From) && v.To.Equals(After.To));
        AddedWaypoint = reader.ReadStation();
    }

    public override bool Validate()
    {
        return After != null && AddedWaypoint != null;
    }

    public override void Run()
    {
        ContractLeg.AddWaypoint(After, AddedWaypoint);

        OfferedContractFocusView view = Ctx.Deps.FocusViewController.GetView<OfferedContractFocusView>();
        if (view == null)
        {
            return;
        }
        Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractFocusBottomBarPlaceable>().SingleOrDefault(placeable => placeable.Contract == ContractLeg.Contract)?.Refresh();

        if (IsLocalCommander || view.DisplayedLeg == ContractLeg)
        {
            view.ShowLeg(ContractLeg);
        }
    }
}
