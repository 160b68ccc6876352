/*
 * Network command that lets a player join the instantiation of a custom contract blueprint. Run
 * reuses the instance already created from the blueprint if one exists. Otherwise it registers a
 * new offered instance, either the one received with the command or a fresh clone of the
 * blueprint. When instance is set at serialization time, it is sent as a saved contract, and
 * receivers add that loaded copy instead of cloning their own.
 */
using Game.Building.SchedulerOffice;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Time;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("joinBlueprintInstantiation")]
public class JoinBlueprintInstantiationCommand : AbstractCommand
{
    public Contract Blueprint;
    /// <summary>
    /// Null on the issuing side until Run creates it. On receivers it is filled from the serialized
    /// saved contract when one was sent.
    /// </summary>
    private Contract instance;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Blueprint);
        writer.WriteSavedContract(instance != null ? new Contract.SavedContract(instance) : null);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Blueprint = reader.ReadContractReference();
        instance = reader.ReadSavedContract()?.Load();
    }

    public override bool Validate()
    {
        return Blueprint?.IsCustom ?? false;
    }

    public override void Run()
    {
        var contract = Ctx.Deps.ContractController.CurrentlyInstantiatedInstance(Blueprint);
        if (contract == null)
        {
            if (instance == null)
            {
                instance = Ctx.Deps.ContractController.CloneContract(Blueprint);
                // The clone keeps the blueprint's contract number, and its schedule is shifted to
                // start at the next whole game minute.
                instance.ContractNumber = Blueprint.ContractNumber;
                instance.ResetLegServiceCodes();
                instance.ShiftScheduleTo(TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime));
            }
            
            Ctx.Deps.ContractController.AddContract(instance);
            contract = instance;
        }
        
        // Per-player state is only tracked in multiplayer. The focus view below is opened only for
        // the issuing player.
        if (Ctx.Deps.NetworkClientController.IsMultiplayer())
        {
            Commander.InstantiatedBlueprint = Blueprint;
            Commander.EditedContract = contract;
            Commander.PlayerContext = PlayerContext.Scheduling;
        }
        
        if (!IsLocalCommander)
        {
            return;
        }

        Ctx.Deps.FocusViewController.ShowView(new OfferedContractFocusView(), contract);
    }
}
