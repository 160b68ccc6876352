/*
 * Network command that applies a player's edit to one station visit: an arrival shift, a departure
 * shift, and/or a platform change. The visit is sent as its index in the contract's flattened
 * schedule, together with a snapshot of every leg's schedule cloned when Contract is assigned. In
 * multiplayer, Validate compares that snapshot with the receiver's current schedule and drops the
 * command on any mismatch. Run applies the time changes through a StationVisitPlaceable, then
 * updates the platform, stores the leg's waypoints as its preset, and recalculates the reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.OfferedContract;
using Game.Railroad;
using Game.Schedule;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("modifyStationVisit")]
public class ModifyStationVisitCommand : AbstractCommand
{
    public StationVisit StationVisit;
    public TimeSpan? ArrivalChange;
    public TimeSpan? DepartureChange;
    /// <summary>
    /// int.MinValue is the no-change marker. Null is a distinct value that is passed on to
    /// ChangePlatformAt.
    /// </summary>
    public int? PlatformNumber = int.MinValue;

    private Contract contract;
    /// <summary>
    /// Assigning the contract clones each leg's schedule at that moment, so later edits to the
    /// contract do not alter the snapshot. The value must not be null, since the setter reads Legs.
    /// </summary>
    public Contract Contract
    {
        get => contract;
        set
        {
            contract = value;
            schedule = contract.Legs
                .Select(contractLeg => contractLeg.Schedule
                    .Select(v => v.Clone())
                    .ToList()).ToList();
        }
    } // for MP only
    /// <summary>
    /// One list per leg, in leg order, written and read back in that same order.
    /// </summary>
    private List<List<StationVisit>> schedule;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Contract);
        // This is an index into the flattened schedule of all legs. A visit not found there is
        // sent as -1, which receivers resolve to a null StationVisit.
        writer.WriteInt(Contract.Schedule.ToList().IndexOf(StationVisit));
        // Time changes travel as tick counts, or as null when absent.
        writer.WriteLongNullable(ArrivalChange?.Ticks);
        writer.WriteLongNullable(DepartureChange?.Ticks);
        writer.WriteIntNullable(PlatformNumber);
        foreach (List<StationVisit> contractLeg in schedule)
        {
            writer.WriteSavedStationVisits(contractLeg
                .Select(v => new StationVisit.SavedStationVisit(v))
                .ToList()
            );
        }
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        contract = reader.ReadContractReference();
        int visitIndex = reader.ReadInt();
        // Contract is null when the reference did not resolve, and StationVisit then stays null.
        List<StationVisit> visits = contract?.Schedule.ToList();
        StationVisit = visits != null && visitIndex >= 0 && visitIndex < visits.Count
            ? visits[visitIndex]
            : null;
        if (reader.ReadLongNullable() is { } arrivalUnits)
        {
            ArrivalChange = TimeSpan.FromTicks(arrivalUnits);
        }

        if (reader.ReadLongNullable() is { } departureUnits)
        {
            DepartureChange = TimeSpan.FromTicks(departureUnits);
        }

        PlatformNumber = reader.ReadIntNullable();
        // When the contract is unknown, the per-leg lists are not read and the snapshot stays
        // empty. Validate already fails on the null contract.
        schedule = [];
        if (contract == null)
        {
            return;
        }

        // The number of lists read equals this peer's leg count, which has to match the sender's
        // for the stream to stay aligned.
        foreach (ContractLeg contractLeg in Contract.Legs)
        {
            schedule.Add(reader.ReadSavedStationVisits()
                .Select(v => v.Load()).ToList());
        }
    }

    public override bool Validate()
    {
        if (Contract == null || StationVisit == null)
        {
            return false;
        }

        // In single player no other editor can interfere, so the snapshot check is skipped.
        if (!Ctx.Deps.NetworkClientController.IsMultiplayer())
        {
            return true;
        }

        // Contract here has already been modified the normal way - i.e. using game functions in ModifyStationVisitExtendableUiView.SendToNetwork
        // therefore we can compare it with the local schedule list, that has been serialized before the call to this command
        // if the values are not the same -> we have concurrency -> command is not valid
        List<StationVisit> scheduleFlat = schedule.SelectMany(s => s).ToList();
        if (Contract.Schedule.Count() != scheduleFlat.Count)
        {
            return false;
        }

        // Visits are compared pairwise in order by station, From and To. Example: if another edit
        // moved one visit's To by a minute, that pair differs and the command is rejected.
        return Contract.Schedule
            .Zip(scheduleFlat, (v1, v2) => v1.Station == v2.Station && v1.From == v2.From && v1.To == v2.To)
            .All(b => b);
    }

    public override void Run()
    {
        // Time changes go through the placeable. When no placeable is on screen for this visit, a
        // temporary one is built from the visit's index within its leg.
        StationVisitPlaceable stationVisitPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<StationVisitPlaceable>()
            .SingleOrDefault(p => p.StationVisit == StationVisit);
        // Single throws unless exactly one leg holds the visit.
        ContractLeg contractLeg = Contract.Legs.Single(l => l.Schedule.Contains(StationVisit));
        if (stationVisitPlaceable == null)
        {
            int index = contractLeg.Schedule.IndexOf(StationVisit);
            stationVisitPlaceable = new StationVisitPlaceable(StationVisit, index, contractLeg);
        }

        AbstractContractFocusView view = Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>();
        bool contractIsCurrentlyDisplayed = view?.Model == Contract;

        // Comparisons involving a null TimeSpan? are false, so a missing change is skipped, and so
        // is a zero change.
        if (ArrivalChange > TimeSpan.Zero)
        {
            stationVisitPlaceable.PlusArrivalTime(ArrivalChange.Value);
        }

        if (ArrivalChange < TimeSpan.Zero)
        {
            stationVisitPlaceable.MinusArrivalTime(ArrivalChange.Value);
        }

        if (DepartureChange > TimeSpan.Zero)
        {
            // Only whether the departure step is large is passed on, meaning ten minutes or more
            // in either direction. For example, +10 min passes true and +5 min passes false.
            stationVisitPlaceable.PlusDepartureTime(DepartureChange.Value >= TimeSpan.FromMinutes(10));
        }

        if (DepartureChange < TimeSpan.Zero)
        {
            stationVisitPlaceable.MinusDepartureTime(DepartureChange.Value <= -TimeSpan.FromMinutes(10));
        }

        if (PlatformNumber != int.MinValue) // int.MinValue means that there is no change
        {
            Contract.ChangePlatformAt(StationVisit, PlatformNumber);
            if (contractIsCurrentlyDisplayed)
            {
                view.RedrawPaths();
            }
        }

        // The leg's current waypoints are stored as its preset, then its reward is recalculated
        // for the edited schedule.
        Ctx.Deps.ContractController.SetWaypointsPreset(contractLeg, contractLeg.Waypoints);
        contractLeg.RecalculateReward();

        // Average speed displays are refreshed only when this contract is the one shown in the
        // focus view.
        if (contractIsCurrentlyDisplayed)
        {
            Ctx.Deps.PlaceableController.GetPlaceablesOfType<AverageSpeedPlaceable>().ToList()
                .ForEach(p => p.Refresh());
        }
    }

    public override string ToString()
    {
        return
            $"{typeof(ModifyStationVisitCommand)} contract = {Contract} stationVisit = {StationVisit} arrivalChange = {ArrivalChange} departureChange = {DepartureChange} platformNumber = {PlatformNumber}";
    }
}
