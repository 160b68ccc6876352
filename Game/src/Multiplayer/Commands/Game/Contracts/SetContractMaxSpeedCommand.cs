/*
 * Sets a contract's speed limit, clamped in Run to the range 1 to 200. For example, 0 becomes 1,
 * 250 becomes 200, and 120 stays 120. Run then refreshes the contract editor panel when it shows
 * this contract.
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
    /// A command sent by the commander client to set a new speed limit for a contract.
    /// </summary>
    [CommandName("setContractMaxSpeed")]
    public class SetContractMaxSpeedCommand : AbstractCommand
    {
        public Contract Contract;
        public int Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteInt(Value);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            Value = reader.ReadInt();
        }

        /// <summary>
        /// Compares the value before clamping, so 250 passes even when MaxSpeed is already 200.
        /// </summary>
        public override bool Validate() => Contract != null && Contract.MaxSpeed != Value;

        public override void Run()
        {
            Contract.MaxSpeed = Value switch {
                <= 0 => 1,
                >= 200 => 200,
                _ => Value
            };

            // Only the first open editor model is checked, and the panel is refreshed only when
            // that model shows this contract.
            var model = Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ContractEditorModel>().FirstOrDefault();
            if (model?.Contract != Contract) {
                return;
            }

            Ctx.Deps.InfoPanelsController.GetInfoPanel<ContractEditorView>(model)?.RefreshMaxSpeed();
        }
    }
}
