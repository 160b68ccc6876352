/*
 * Adds a new contract, together with optional train prototypes for its legs, to every participant.
 * The contract is sent in full as a saved contract rather than as a reference, followed by a
 * prototype count and each saved train. Validate drops duplicates and prototype lists that are
 * longer than the leg list. Run registers the contract and then pairs prototype i with leg i.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Game.Context;
using Game.Contract;
using Game.Train;
using static Game.TrainRepository;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("addContract")]
public class AddContractCommand : AbstractCommand
{
    

    public Contract Contract;
    /// <summary>
    /// Matched to legs by position, so it may be shorter than Legs; any trailing legs keep their
    /// existing prototype.
    /// </summary>
    public List<global::Game.Train.Train> Prototypes;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteSavedContract(new Contract.SavedContract(Contract));
        // When Prototypes is null, a count of 0 is written, and the reader then gets an empty list
        // rather than null.
        writer.WriteInt(Prototypes?.Count ?? 0);
        foreach (var prototype in Prototypes ?? [])
        {
            writer.WriteSavedTrain(new SavedTrainFull(prototype));
        }
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadSavedContract().Load();
        int count = reader.ReadInt();
        Prototypes = [];
        for (int i = 0; i < count; i++)
        {
            Prototypes.Add(reader.ReadSavedTrain().Load());
        }
    }

    public override bool Validate()
    {
        if (Ctx.Deps.ContractController.Contracts.Any(c => c.Equals(Contract))) // prevents duplicates, can happen when run locally and by server
        {
            UnityEngine.Debug.LogWarning($"Contract {Contract} not added, already exists (by ContractNumber)");
            return false;
        }

        // A longer list would index past the last leg in Run.
        if (Prototypes != null && Prototypes.Count > Contract.Legs.Count)
        {
            return false;
        }

        return true;
    }

    public override void Run()
    {
        Ctx.Deps.ContractController.AddContract(Contract);
        // When Prototypes is null, the lifted comparison i < null is false, so the loop body never
        // runs.
        for (int i = 0; i < Prototypes?.Count; i++)
        {
            Ctx.Deps.TrainRepository.AddTrain(Prototypes[i]);
            Contract.Legs[i].Prototype = Prototypes[i];
        }
    }
}
