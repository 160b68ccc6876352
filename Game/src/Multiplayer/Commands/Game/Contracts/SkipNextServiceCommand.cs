/*
 * Skips the next instance of a repeated contract through the contract controller. The property
 * pattern in Validate fails both for a null contract and for a contract that cannot skip.
 */
using Game.Context;
using Game.Contract;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to skip the next instance of a repeated contract.
    /// </summary>
    [CommandName("skipNextService")]
    public class SkipNextServiceCommand : AbstractCommand
    {
        public Contract Contract;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
        }

        public override bool Validate() => Contract is { CanSkipNextInstance: true };

        public override void Run() => Ctx.Deps.ContractController.SkipNextInstance(Contract);
    }
}
