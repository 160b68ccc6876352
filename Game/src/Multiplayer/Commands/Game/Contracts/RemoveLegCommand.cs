/*
 * Network command that removes one leg from a contract, then refreshes the contract editor if it
 * is open. After removal the contract corrects its remaining legs, and every remaining leg's
 * reward is recalculated.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Mirror;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("removeLeg")]
public class RemoveLegCommand : AbstractCommand
{
    public ContractLeg LegToRemove;
    public ContractLeg LegToShow;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractLegReference(LegToRemove);
        writer.WriteContractLegReference(LegToShow);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        LegToRemove = reader.ReadContractLegReference();
        LegToShow = reader.ReadContractLegReference();
    }

    public override bool Validate()
    {
        return LegToRemove != null;
    }

    public override void Run()
    {
        // The contract is taken from the leg itself, so no contract reference is sent with the
        // command.
        Contract contract = LegToRemove.Contract;

        contract.Legs.Remove(LegToRemove);
        contract.CorrectLegsAfterModification();
        contract.Legs.ForEach(contractLeg => contractLeg.RecalculateReward());

        EditorContractFocusView view = Ctx.Deps.FocusViewController.GetView<EditorContractFocusView>();
        if (view == null)
        {
            return;
        }

        Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractFocusBottomBarPlaceable>().SingleOrDefault(placeable => placeable.Contract == contract)?.Refresh();

        // The issuing player, and anyone who was viewing the removed leg, is moved to LegToShow.
        if (IsLocalCommander || view.DisplayedLeg == LegToRemove)
        {
            view.ShowLeg(LegToShow);
        }
    }
}
