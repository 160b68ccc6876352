/*
 * Sets a contract leg's reversed-dispatch flag, which has three states: true, false or null. All
 * three travel as a nullable bool and are assigned as is. Validate refuses a missing leg and a
 * value equal to the current one.
 */
using Game.Context;
using Game.Contract;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to set the direction of the contract leg train dispatch.
    /// </summary>
    [CommandName("setDispatchReversed")]
    public class SetDispatchReversedCommand : AbstractCommand
    {
        public ContractLeg ContractLeg;
        public bool? Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractLegReference(ContractLeg);
            writer.WriteBoolNullable(Value);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            ContractLeg = reader.ReadContractLegReference();
            Value = reader.ReadBoolNullable();
        }

        public override bool Validate() => ContractLeg != null && ContractLeg.DispatchReversed != Value;

        public override void Run() => ContractLeg.DispatchReversed = Value;
    }
}
