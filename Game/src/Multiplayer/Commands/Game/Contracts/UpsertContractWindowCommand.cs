/*
 * Creates a shared contract window or updates the one with the same uuid, through the contract
 * controller. The start and end are times of day sent as ticks. Validate needs a non-empty uuid, a
 * non-null name, and both times in the range from zero up to one day. Only equal start and end are
 * refused.
 */
using System;
using Game.Context;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to create or edit an existing window definition shared by contracts.
    /// </summary>
    [CommandName("upsertContractWindow")]
    public class UpsertContractWindowCommand : AbstractCommand
    {
        public string Uuid;
        public string Name;
        public long StartTicks;
        public long EndTicks;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteString(Uuid);
            writer.WriteString(Name);
            writer.WriteLong(StartTicks);
            writer.WriteLong(EndTicks);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Uuid = reader.ReadString();
            Name = reader.ReadString();
            StartTicks = reader.ReadLong();
            EndTicks = reader.ReadLong();
        }

        /// <summary>
        /// End may come before Start, so 22:00 to 02:00 passes; an empty name passes, while a null
        /// name fails.
        /// </summary>
        public override bool Validate() =>
            !string.IsNullOrEmpty(Uuid) &&
            Name != null &&
            StartTicks != EndTicks &&
            StartTicks is >= 0 and < TimeSpan.TicksPerDay &&
            EndTicks is >= 0 and < TimeSpan.TicksPerDay;

        public override void Run()
        {
            Ctx.Deps.ContractController.UpsertWindow(Uuid, Name, TimeSpan.FromTicks(StartTicks), TimeSpan.FromTicks(EndTicks));
        }
    }
}
