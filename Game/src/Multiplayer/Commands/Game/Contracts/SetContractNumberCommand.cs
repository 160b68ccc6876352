/*
 * Renames a contract's service number and then resets its legs' service codes, so the codes follow
 * the new number. The contract-modified event is raised after both changes. The editor panel is
 * refreshed only when it shows this contract. Validate refuses null, empty or whitespace-only
 * numbers and unchanged ones.
 */
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.InfoPanel.Variants;
using Mirror;
using Newtonsoft.Json;
using System.Linq;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to set a new contract number (number of the service).
    /// </summary>
    [CommandName("setContractNumber")]
    public class SetContractNumberCommand : AbstractCommand
    {
        public Contract Contract;
        public string Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteString(Value);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            Value = reader.ReadString();
        }

        public override bool Validate() => Contract != null && !string.IsNullOrWhiteSpace(Value) && Contract.ContractNumber != Value;

        public override void Run()
        {
            Contract.ContractNumber = Value;
            // Must follow the assignment, since the reset takes place after the contract already
            // holds the new number.
            Contract.ResetLegServiceCodes();
            Ctx.Deps.EventManager.TriggerContractModified(Contract);

            var model = Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ContractEditorModel>().FirstOrDefault();
            if (model?.Contract != Contract) {
                return;
            }

            Ctx.Deps.InfoPanelsController.GetInfoPanel<ContractEditorView>(model)?.RefreshContractNumber();
        }
    }
}
