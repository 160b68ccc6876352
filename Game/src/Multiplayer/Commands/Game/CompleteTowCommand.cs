using System;
using System.Linq;
using Game.Railroad;
using Game.Train;
using Mirror;
using UnityEngine;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

/// <summary>
/// Ends a tow: detaches the service loco as a new train and leaves the recovered train held by a
/// User stop.
/// </summary>
[CommandName("completeTow")]
public class CompleteTowCommand : AbstractCommand
{
    public string TowedTrainUuid = null!;

    // Uuid for the detached service loco, assigned when the command is created
    public string NewServiceLocoUuid = Guid.NewGuid().ToString();

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.Write(TowedTrainUuid);
        writer.Write(NewServiceLocoUuid);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        TowedTrainUuid = reader.ReadString();
        NewServiceLocoUuid = reader.ReadString();
    }

    public override bool Validate()
    {
        return !string.IsNullOrEmpty(TowedTrainUuid);
    }

    public override void Run()
    {
        var towed = Context.Ctx.Deps.TrainRepository.GetTrainByUuid(TowedTrainUuid!);
        // A train that is missing or no longer under tow makes the command a no-op, so a repeated
        // delivery does nothing.
        if (towed == null || !towed.UnderTow)
        {
            return;
        }

        var serviceLoco = towed.Vehicles.OfType<Locomotive>().FirstOrDefault(loco => loco.IsServiceUnit);
        if (serviceLoco == null)
        {
            return;
        }

        // Whether the towed train stands at a platform of its next scheduled station.
        var arrivingAtStation = towed.Head is IPlatformConnection p && p.Platform != null &&
                                !towed.FinishedSchedule && towed.NextStationVisit()?.Station == p.Platform.Station;

        var serviceLocoTrain = Context.Ctx.Deps.GameControllers.TrainController.DetachLocomotive(towed, serviceLoco);
        if (serviceLocoTrain == towed)
        {
            UnityEngine.Debug.LogError($"CompleteTow: could not detach service unit from {towed}; leaving under tow.");
            return;
        }
        // The detached loco is the service loco again, under the uuid every peer was sent.
        Context.Ctx.Deps.TrainRepository.Remove(serviceLocoTrain);
        serviceLocoTrain.Uuid = NewServiceLocoUuid;
        serviceLocoTrain.ReportingNumber = serviceLoco.ServiceReportingNumber;
        serviceLocoTrain.MaxSpeed = global::Game.MaintenanceDepot.ServiceLocoMaxSpeedKmph / 3.6f;
        serviceLocoTrain.IsServiceLoco = true;
        Context.Ctx.Deps.TrainRepository.AddTrain(serviceLocoTrain);

        towed.UnderTow = false;
        Context.Ctx.Deps.EventManager.TriggerTrainRecovered(towed);

        towed.BoardTrain?.Refresh(false, false);

        // Drop the Station stop reason unless the train is at its next station, and hold it with a User stop.
        var oldStopReasons = towed.StopReasons.ToHashSet();
        // Removing the Station reason elsewhere keeps the train from waiting for a station it is
        // not at.
        if (!arrivingAtStation)
        {
            towed.StopReasons.Remove(StopReason.Station);
        }
        towed.StopReasons.Add(StopReason.User);
        // The old set is copied first so the event can report what changed.
        Context.Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(towed, oldStopReasons, true);
    }

    public override string ToString()
    {
        return $"CompleteTowCommand towed={TowedTrainUuid} newLoco={NewServiceLocoUuid}";
    }
}
