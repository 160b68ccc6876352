/*
 * Sets or clears the maximum number of future instances of a repeated contract. Value may be null,
 * and it is sent and assigned as is. Validate refuses a missing contract and a value equal to the
 * current one, so no-op changes never run.
 */
using Game.Context;
using Game.Contract;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to set a new maximum count for new instances of a repeated contract.
    /// </summary>
    [CommandName("setContractMaxCount")]
    public class SetContractMaxCountCommand : AbstractCommand
    {
        public Contract Contract;
        public int? Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteIntNullable(Value);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            Value = reader.ReadIntNullable();
        }

        public override bool Validate() => Contract != null && Contract.MaxCount != Value;

        public override void Run() => Contract.MaxCount = Value;
    }
}
