/*
 * Adds a station visit to one leg of a contract. An empty leg gets a first visit timed after the
 * previous leg. Otherwise a waypoint visit is inserted straight after a chosen visit. The chosen
 * visit is sent as a saved copy and then matched back to the leg's own instance, so that IndexOf
 * and Insert work on the real list. After either path, waypoints are regenerated and an open
 * editor view is refreshed.
 */
using Game;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using Game.Schedule;
using Game.Time;
using Mirror;
using Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("addVisit")]
public class AddVisitCommand : AbstractCommand
{
    public ContractLeg ContractLeg;
    public StationVisit After;
    public Station AddedStation;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractLegReference(ContractLeg);
        // A list of zero or one saved visits encodes an optional After visit, so a null After
        // reaches the reader as an empty list.
        List<StationVisit.SavedStationVisit> afterVisits = new();
        if (After != null)
        {
            afterVisits.Add(new StationVisit.SavedStationVisit(After));
        }
        writer.WriteSavedStationVisits(afterVisits);
        writer.WriteStation(AddedStation);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        ContractLeg = reader.ReadContractLegReference();
        After = reader.ReadSavedStationVisits().FirstOrDefault()?.Load();
        if (After != null)
        {
            // Matches on station, From and To to find the live visit object. SingleOrDefault
            // throws if two visits in the leg share all three.
            After = ContractLeg?.Schedule.SingleOrDefault(v => v.Station.Equals(After.Station) && v.From.Equals(After.From) && v.To.Equals(After.To));
        }
        AddedStation = reader.ReadStation();
    }

    public override bool Validate()
    {
        return ContractLeg != null && AddedStation != null;
    }

    public override void Run()
    {
        // A null After, from an empty list on the wire, selects the first-visit path.
        if (After == null) // first visit
        {
            AddFirstVisit();
        }
        else
        {
            AddExtraVisit();
        }

        ContractLeg.Contract.GenerateWaypointsForBlueprint(ContractLeg);

        EditorContractFocusView view = Ctx.Deps.FocusViewController.GetView<EditorContractFocusView>();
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

    private void AddFirstVisit()
    {
        Contract contract = ContractLeg.Contract;
        int index = contract.Legs.IndexOf(ContractLeg);
        ITimeController timeControls = Ctx.Deps.GameControllers.TimeController;
        // The first leg starts at the clamped current time; a later leg starts one minute after
        // the previous leg's last visit ends, for example at 10:31 if that visit ends at 10:30.
        var currentTime = timeControls.ClampCurrentTime(index == 0 ? null : contract.Legs[index - 1].Schedule.LastOrDefault()?.To.Add(TimeSpan.FromMinutes(1)));
        StationVisit visit = new(currentTime, AddedStation, null)
        {
            RoutingRole = StationVisit.ERoutingRole.Contracted
        };
        var type = contract.TrainType;
        if (type is TrainType.COMMUTER or TrainType.URBAN)
        {
            visit.MinimalDuration = TrainController.DefaultStopDuration;
            visit.To = currentTime.Add(TimeSpan.FromMinutes(1));
        }
        // The nullable arithmetic gives null when any part is missing, such as on the first leg;
        // the comparison below is then false and no shift is made.
        var predecessorEnd = ContractLeg?.Previous?.Schedule?.LastOrDefault()?.From + ContractLeg?.Previous?.Intermission;

        var visitEnd = visit.To;
        var offset = predecessorEnd - visitEnd;
        // Worked example: if predecessorEnd is 10:05 and the visit ends at 10:01, the offset is 4
        // minutes and both ends of the visit move forward by 4 minutes.
        if (offset > TimeSpan.Zero)
        {
            visit.Shift(offset.Value, offset.Value);
        }

        ContractLeg.Schedule.Add(visit);
        // Looks for the visit's position in the contract-wide schedule to learn whether any later
        // legs already have visits.
        var currentVisitIndex = contract.Schedule.ToList().IndexOf(visit);
        var endVisit = contract.Schedule.Count() - 1;
        var hasMoreVisit = endVisit > currentVisitIndex;
        // propagate time shift ?
        if (hasMoreVisit)
        {
            // Only the first later leg that has a visit is shifted, because of the break;
            // ShiftScheduleAfter carries the shift on to the visits after it.
            for (int legIndex = index + 1; legIndex < contract.Legs.Count; legIndex++)
            {

                var successorVisit = contract.Legs[legIndex].Schedule.FirstOrDefault();
                if (successorVisit == null) continue;

                // If the successor starts before currentTime it moves up to meet it; for example,
                // 09:58 against 10:00 gives a 2-minute shift. Otherwise it moves by one minute.
                var timeShift = successorVisit.From < currentTime ? currentTime - successorVisit.From : TimeSpan.FromMinutes(1);
                contract.ShiftScheduleAt(successorVisit, timeShift, timeShift);
                contract.ShiftScheduleAfter(successorVisit, timeShift);
                break;
            }
        }
    }

    private void AddExtraVisit()
    {
        // The new visit starts one minute after After ends, clamped through the time controller.
        var visitTime = Ctx.Deps.GameControllers.TimeController.ClampCurrentTime(After.To.Add(TimeSpan.FromMinutes(1)));
        StationVisit visit = new(visitTime, AddedStation, null)
        {
            RoutingRole = StationVisit.ERoutingRole.Waypoint
        };
        var type = ContractLeg.Contract.TrainType;
        if (type is TrainType.COMMUTER or TrainType.URBAN)
        {
            // Stations marked as waypoints get no dwell, even on commuter and urban contracts.
            if (!AddedStation.IsWaypoint)
            {
                visit.MinimalDuration = TrainController.DefaultStopDuration;
                visit.To = visitTime.Add(TimeSpan.FromMinutes(1));
            }
        }
        var index = ContractLeg.Schedule.IndexOf(After);
        // The visit is placed directly after After, so any visits that followed After move down by
        // one.
        ContractLeg.Schedule.Insert(index + 1, visit);
    }

}
