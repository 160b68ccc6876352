/*
 * Schedules the next instance of a repeated contract so that every peer ends with the same trains.
 * On the side that first runs it, the command asks the contract controller to schedule and records
 * the resulting trains, scheduled count and last offset. NetworkSerialize then sends these values
 * along. A receiver that gets a train list adds those trains to the timetable and copies the
 * counters instead of scheduling again. A null list is sent as a null count, which makes the
 * receiver take the scheduling branch itself.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Contract;
using Game.Train;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to schedule the next instance of a repeated contract.
    /// </summary>
    [CommandName("scheduleNextInstance")]
    public class ScheduleNextInstanceCommand : AbstractCommand
    {
        public Contract Contract;
        /// <summary>
        /// Null means this instance has not scheduled yet, and Run uses that to choose its branch.
        /// </summary>
        private List<Train> scheduledTrains;
        private int contractScheduledCount;
        /// <summary>
        /// The offset is kept in ticks so that null can still stand for no offset.
        /// </summary>
        private long? contractLastScheduledOffsetTicks;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteInt(contractScheduledCount);
            writer.WriteLongNullable(contractLastScheduledOffsetTicks);
            // A null count tells the reader that no train list follows.
            writer.WriteIntNullable(scheduledTrains?.Count);
            if (scheduledTrains != null) {
                foreach (var train in scheduledTrains) {
                    writer.WriteSavedTrain(new global::Game.TrainRepository.SavedTrainFull(train));
                }
            }
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            contractScheduledCount = reader.ReadInt();
            contractLastScheduledOffsetTicks = reader.ReadLongNullable();

            var trainCount = reader.ReadIntNullable();
            if (trainCount != null) {
                scheduledTrains = new List<Train>();
                for (var i = 0; i < trainCount; ++i) {
                    var saved = reader.ReadSavedTrain();
                    var train = saved.Load();
                    // The contract leg is attached after Load, using the same saved record.
                    saved.LoadContractLeg(train);
                    scheduledTrains.Add(train);
                }
            }
        }

        /// <summary>
        /// Rejected contracts are refused; any other status is allowed.
        /// </summary>
        public override bool Validate() => Contract != null && Contract.Status is not ContractStatus.REJECTED;

        public override void Run()
        {
            if (scheduledTrains == null) {
                scheduledTrains = Ctx.Deps.ContractController.ScheduleNextInstance(Contract);
                contractScheduledCount = Contract.ScheduledCount;
                contractLastScheduledOffsetTicks = Contract.LastScheduledOffset?.Ticks;

                // When the controller schedules nothing, Run returns early and the scheduled event
                // is not raised.
                if (scheduledTrains == null) {
                    return;
                }
            }
            else {
                foreach (var train in scheduledTrains) {
                    Ctx.Deps.Timetable.AddTrain(train);
                }
                // Restores the commander's offset, keeping null as null.
                Contract.LastScheduledOffset = contractLastScheduledOffsetTicks != null ? System.TimeSpan.FromTicks((long)contractLastScheduledOffsetTicks) : null;
                Contract.ScheduledCount = contractScheduledCount;
            }

            Ctx.Deps.EventManager.TriggerContractInstanceScheduled(Contract);
        }
    }
}
