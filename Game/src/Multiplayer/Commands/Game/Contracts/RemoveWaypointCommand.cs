/*
 * Removes one scheduled station visit from a contract leg. The visit travels as its index in the
 * leg schedule together with its station, not as an object. Validate resolves the pair back to a
 * visit and fails if the schedule no longer matches. Run removes the visit and refreshes the
 * offered-contract focus view when it is open.
 */
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using Game.Schedule;
using Mirror;
using Newtonsoft.Json;
using System.Linq;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to remove a waypoint at a station from a contract leg schedule.
    /// </summary>
    [CommandName("removeWaypoint")]
    public class RemoveWaypointCommand : AbstractCommand
    {
        public ContractLeg ContractLeg;
        private int waypointIndex;
        private Station station;
        public StationVisit Waypoint
        {
            // Resolves only while the stored index is inside the schedule and still points at the
            // same station; if the schedule has shifted, the result is null and Validate fails.
            get => ContractLeg != null && waypointIndex >= 0 && waypointIndex < ContractLeg.Schedule.Count &&
                   ContractLeg.Schedule[waypointIndex].Station == station ? ContractLeg.Schedule[waypointIndex] : null;
            set
            {
                // ContractLeg must already be set, and a visit missing from the schedule yields
                // index -1, which the getter then rejects.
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

        public override bool Validate() => Waypoint != null;

        public override void Run()
        {
            ContractLeg.RemoveWaypoint(Waypoint);
            if (Ctx.Deps.FocusViewController.GetView<OfferedContractFocusView>() is { } focusView)
            {
                // Refreshes the bottom-bar placeable for this contract; SingleOrDefault throws if
                // two placeables share the same contract.
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractFocusBottomBarPlaceable>().SingleOrDefault(placeable => placeable.Contract == ContractLeg.Contract)?.Refresh();
                // Other clients redraw the leg only when they are showing this leg, so their own
                // view is left alone.
                if (IsLocalCommander || focusView.DisplayedLeg == ContractLeg) {
                    focusView.ShowLeg(ContractLeg);
                }
            }
        }
    }
}
