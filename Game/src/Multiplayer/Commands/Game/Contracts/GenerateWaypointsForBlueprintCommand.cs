/*
 * Network command that regenerates a contract's waypoints and then refreshes the contract editor
 * view if one is open. Only the contract and the leg to display are sent over the network.
 * Validate rejects the command when the contract reference did not resolve on the receiving side.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("generateWaypointsForBlueprint")]
public class GenerateWaypointsForBlueprintCommand : AbstractCommand
{
    public Contract Contract;
    public ContractLeg LegToShow;
    
    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Contract);
        writer.WriteContractLegReference(LegToShow);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadContractReference();
        LegToShow = reader.ReadContractLegReference();
    }

    public override bool Validate()
    {
        return Contract != null;
    }

    public override void Run()
    {
        Contract.GenerateWaypointsForBlueprint(null);

        EditorContractFocusView view = Ctx.Deps.FocusViewController.GetView<EditorContractFocusView>();
        // With no editor view open there is nothing to redraw, but the waypoint change above has
        // still been applied.
        if (view == null)
        {
            return;
        }

        Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractFocusBottomBarPlaceable>()
            .SingleOrDefault(placeable => placeable.Contract == Contract)?.Refresh();
        // The issuing player always jumps to LegToShow. Other players only redraw if they were
        // already viewing that leg, so their current view is not switched.
        if (IsLocalCommander || view.DisplayedLeg == LegToShow)
        {
            view.ShowLeg(LegToShow);
        }
    }
}
