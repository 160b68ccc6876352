/*
 * Inserts an empty leg into a contract at a given position. The leg's Uuid is chosen by the sender
 * so that every participant creates a leg with the same id. After inserting, the legs are
 * corrected and the reward of every leg is recalculated. An open contract editor is refreshed, and
 * only the local commander is moved to the new leg.
 */
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Time;
using Mirror;
using Utils.Extensions;
using System;
using System.Linq;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("addLeg")]
public class AddLegCommand : AbstractCommand
{
    public Contract Contract;
    public int Index;
    public string Uuid;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteContractReference(Contract);
        writer.WriteInt(Index);
        writer.WriteString(Uuid);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Contract = reader.ReadContractReference();
        Index = reader.ReadInt();
        Uuid = reader.ReadString();
    }

    public override bool Validate()
    {
        // Index may equal Legs.Count, which appends; with 2 legs, the values 0, 1 and 2 pass.
        return Contract != null && Index >= 0 && Index <= Contract.Legs.Count;
    }

    public override void Run()
    {
        ContractLeg leg = new(Uuid, Contract.ContractNumber, Contract, ReuseMode.ARRIVE_EXIT, null, null, null, TimeSpan.Zero);
        Contract.Legs.Insert(Index, leg);

        Contract.CorrectLegsAfterModification();
        // Every leg's reward is recalculated, not only the new one's, since the insert runs
        // CorrectLegsAfterModification over the whole contract.
        Contract.Legs.ForEach(contractLeg => contractLeg.RecalculateReward());

        EditorContractFocusView view = Ctx.Deps.FocusViewController.GetView<EditorContractFocusView>();
        // Without an open editor view, the bottom bar is not refreshed either.
        if (view == null)
        {
            return;
        }
        Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractFocusBottomBarPlaceable>().SingleOrDefault(placeable => placeable.Contract == Contract)?.Refresh();

        if (IsLocalCommander)
        {
            view.ShowLeg(leg);
        }
    }
}
