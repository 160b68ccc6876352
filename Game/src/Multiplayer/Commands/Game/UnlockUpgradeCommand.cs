/*
 * Network command that completes a research item. The item is sent by its Id and looked up again
 * in the receiver's research list. Validate requires the item to be found, not yet researched and
 * allowed by CanResearch. Run deducts the item's three point costs from the wallet, then completes
 * its research.
 */
using System.Linq;
using Game.Context;
using static Game.ResearchController;
using Mirror;

namespace Multiplayer.Commands.Game
{
    [CommandName("unlockUpgrade")]
    public class UnlockUpgradeCommand : AbstractCommand
    {
        public ResearchItem ResearchItem;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteString(ResearchItem.Id);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            var researchItemId = reader.ReadString();
            // FirstOrDefault yields null for an unknown Id. Validate then fails, because
            // null?.Researched is null, not false.
            ResearchItem = Ctx.Deps.ResearchController.ResearchItems.FirstOrDefault(i => i.Id == researchItemId);
        }

        public override bool Validate()
        {
            return ResearchItem?.Researched == false && Ctx.Deps.ResearchController.CanResearch(ResearchItem);
        }

        public override void Run()
        {
            // Each cost is subtracted by adding its negation, so 50 primary points needed becomes
            // AddResearchPointsPrimary(-50).
            Ctx.Deps.GameControllers.Wallet.AddResearchPointsPrimary(-ResearchItem.PrimaryPointsNeeded);
            Ctx.Deps.GameControllers.Wallet.AddResearchPointsSecondary(-ResearchItem.SecondaryPointsNeeded);
            Ctx.Deps.GameControllers.Wallet.AddResearchPointsTertiary(-ResearchItem.TertiaryPointsNeeded);
            Ctx.Deps.ResearchController.CompleteResearch(ResearchItem.Research);
        }
    }
}
