/*
 * Changes a contract's train type and keeps delay and wrong-platform penalizations equal on every
 * peer. The first Run has null penalizations, so it records the values the contract holds after
 * ChangeTrainType, and NetworkSerialize sends them. A receiver gets non-null values and writes
 * them over its own after ChangeTrainType. Both penalizations are set and read together.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.InfoPanel.Variants;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to set a new train type of a contract.
    /// </summary>
    [CommandName("setContractTrainType")]
    public class SetContractTrainTypeCommand : AbstractCommand
    {
        public Contract Contract;
        public TrainType Value;
        /// <summary>
        /// Null until the first Run or a deserialize fills them.
        /// </summary>
        private int? delayPenalization, wrongPlatformPenalization;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteByte((byte)Value);
            writer.WriteIntNullable(delayPenalization);
            writer.WriteIntNullable(wrongPlatformPenalization);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            Value = (TrainType)reader.ReadByte();
            delayPenalization = reader.ReadIntNullable();
            wrongPlatformPenalization = reader.ReadIntNullable();
        }

        /// <summary>
        /// Only the contract is checked, so choosing the current train type runs again.
        /// </summary>
        public override bool Validate() => Contract != null;

        public override void Run()
        {
            Contract.ChangeTrainType(Value);

            if (delayPenalization == null) {
                delayPenalization = Contract.DelayPenalization;
                wrongPlatformPenalization = Contract.WrongPlatformPenalization;
            }
            else {
                Contract.DelayPenalization = (int)delayPenalization;
                // Safe to force because this branch is reached only when deserialization filled
                // both values together.
                Contract.WrongPlatformPenalization = (int)wrongPlatformPenalization!;
            }

            var model = Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ContractEditorModel>().FirstOrDefault();
            if (model?.Contract != Contract) {
                return;
            }

            var infoPanel = Ctx.Deps.InfoPanelsController.GetInfoPanel<ContractEditorView>(model);
            infoPanel?.DisplayCurrentTrainType();
            infoPanel?.RefreshContractAward();
        }
    }
}
