/*
 * Network command that splits a service locomotive unit off a stationary train and makes it a
 * standalone service loco again. Validate requires a train on the board at zero speed that is not
 * itself a service loco and that holds a locomotive flagged as a service unit. Run detaches that
 * unit and re-registers the result under the UUID carried in the command. It then settles the
 * remaining train: a towed train is either recovered at a platform or broken down again, and in
 * every case it gets a User stop reason.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;
using UnityEngine;

namespace Multiplayer.Commands.Game.Trains
{
    using Debug = UnityEngine.Debug;

    [CommandName("detachServiceLoco")]
    public class DetachServiceLocoCommand : AbstractCommand
    {
        public Train Train;
        // Sender's allocated UUID for the new standalone loco, so every peer
        // uses the same identity instead of minting its own.
        public string NewServiceLocoUuid = Guid.NewGuid().ToString();

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteString(NewServiceLocoUuid);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            NewServiceLocoUuid = reader.ReadString();
        }

        public override bool Validate()
        {
            if (Train == null || !Train.OnBoard || Train.CurrentSpeed != 0f || Train.IsServiceLoco)
            {
                return false;
            }

            return Train.Vehicles.OfType<Locomotive>().Any(loco => loco.IsServiceUnit);
        }

        public override void Run()
        {
            // Only the first service unit found is detached, even if the train holds more than
            // one.
            var serviceUnit = Train.Vehicles.OfType<Locomotive>().FirstOrDefault(loco => loco.IsServiceUnit);
            if (serviceUnit == null)
            {
                return;
            }

            // Captured before DetachLocomotive runs and used afterwards to decide how the
            // remaining train is settled.
            var wasUnderTow = Train.UnderTow;

            var serviceLocoTrain = Ctx.Deps.GameControllers.TrainController.DetachLocomotive(Train, serviceUnit);
            // DetachLocomotive returns the original train when it could not split the unit off.
            // That case is logged and Run stops before any change to the repository.
            if (serviceLocoTrain == Train)
            {
                Debug.LogError($"DetachServiceLoco: could not detach service unit from {Train}.");
                return;
            }
            // The detached loco is the service loco again, under the uuid every peer was sent.
            Ctx.Deps.TrainRepository.Remove(serviceLocoTrain);
            // The train leaves the repository before its Uuid changes and is added back after its
            // fields are set, so it is stored under the shared identity.
            serviceLocoTrain.Uuid = NewServiceLocoUuid;
            serviceLocoTrain.ReportingNumber = serviceUnit.ServiceReportingNumber;
            // Divides by 3.6 to turn km/h into m/s: for example, 36 km/h becomes 10.
            serviceLocoTrain.MaxSpeed = global::Game.MaintenanceDepot.ServiceLocoMaxSpeedKmph / 3.6f;
            serviceLocoTrain.IsServiceLoco = true;
            Ctx.Deps.TrainRepository.AddTrain(serviceLocoTrain);

            // Taken before BrokenDown and User are added, so the single event at the end reports
            // the set as it was before this command.
            var previousStopReasons = Train.StopReasons.ToHashSet();

            // A train that was under tow is recovered on a platform, otherwise broken down again.
            if (wasUnderTow)
            {
                Train.UnderTow = false;
                // Recovery needs the head to be a platform connection with a non-null platform.
                // Anywhere else the train is marked broken down and its span is flagged.
                if (Train.Head is IPlatformConnection { Platform: not null })
                {
                    Ctx.Deps.EventManager.TriggerTrainRecovered(Train);
                }
                else
                {
                    Train.StopReasons.Add(StopReason.BrokenDown);
                    Node.MarkBrokenDownSpan(Train);
                    Ctx.Deps.EventManager.TriggerTrainBrokeDown(Train);
                }

                Train.BoardTrain?.Refresh();
            }

            // Added for every detach, towed or not. The event below is raised whether or not User
            // was new, unlike StopTrainCommand, which returns early.
            Train.StopReasons.Add(StopReason.User);
            Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(Train, previousStopReasons, false);
        }

        public override string ToString()
        {
            return $"{nameof(DetachServiceLocoCommand)} train={Train?.ReportingNumber} newLoco={NewServiceLocoUuid}";
        }
    }
}
