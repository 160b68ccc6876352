/*
 * Changes the period between instances of a repeated contract. The period travels as ticks.
 * Validate accepts only a positive period that differs from the current one. Run stores it,
 * replans pending instances, and raises the modification event only after the replanning.
 */
using System;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.InfoPanel.Variants;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to set a new period between new instances of a repeated contract.
    /// </summary>
    [CommandName("setContractPeriod")]
    public class SetContractPeriodCommand : AbstractCommand
    {
        public Contract Contract;
        public TimeSpan Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteLong(Value.Ticks);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            Value = new TimeSpan(reader.ReadLong());
        }

        /// <summary>
        /// A zero or negative tick count fails, so the period is always strictly positive.
        /// </summary>
        public override bool Validate() => Contract != null && Contract.Period != Value && Value > TimeSpan.Zero;

        public override void Run()
        {
            Contract.Period = Value;
            Ctx.Deps.ContractController.ReplanPendingInstances(Contract);
            Ctx.Deps.EventManager.TriggerContractModified(Contract);
        }
    }
}
