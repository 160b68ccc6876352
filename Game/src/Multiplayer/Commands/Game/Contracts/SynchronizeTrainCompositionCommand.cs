/*
 * Copies a contract's train composition from the commander to every peer. Setting Contract takes a
 * snapshot of its composition into a separate list, which is what gets sent. The receiver reads
 * the contract and the list straight into the backing fields, without going through the setter.
 * Run replaces the contract's composition in place and redraws the editor panel if it shows this
 * contract.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Train;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander to synchronize trains composition with the client that shows the commander train stock state.
    /// The client triggers the command.
    /// </summary>
    [CommandName("synchronizeTrainComposition")]
    public class SynchronizeTrainCompositionCommand : AbstractCommand
    {
        private Contract contract;
        private List<Vehicle> trainComposition;
        public Contract Contract
        {
            get => contract;
            set
            {
                contract = value;
                // ToList makes a copy, which is needed on the commander: Run clears
                // Contract.TrainComposition before adding this list, so sharing the same list
                // would add nothing. The value must be non-null.
                trainComposition = contract.TrainComposition.ToList();
            }
        }

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(contract);
            writer.WriteTrainComposition(trainComposition);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            contract = reader.ReadContractReference();
            trainComposition = reader.ReadTrainComposition();
        }

        public override bool Validate() => Contract != null;

        public override void Run()
        {
            // Keeps the same list instance and replaces only its contents.
            Contract.TrainComposition.Clear();
            Contract.TrainComposition.AddRange(trainComposition);

            var model = Ctx.Deps.InfoPanelsController.GetInfoPanelModels<ContractEditorModel>().FirstOrDefault();
            if (model?.Contract != Contract) {
                return;
            }

            Ctx.Deps.InfoPanelsController.GetInfoPanel<ContractEditorView>(model)?.DisplayCurrentTrainComposition();
        }
    }
}
