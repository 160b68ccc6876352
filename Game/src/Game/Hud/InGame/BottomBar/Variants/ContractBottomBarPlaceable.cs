using System.Linq;
using Game.Context;

namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// The placeable that is used for the contract bottom bar.
    /// </summary>
    public class ContractBottomBarPlaceable : BottomBarPlaceable
    {
        /// <summary>
        /// Rewards are shown only when the contract has a schedule entry.
        /// </summary>
        public bool RewardsShown => ShownContract.Schedule.Count() != 0;
        
        public Contract.Contract ShownContract { get; }

        /// <summary>
        /// Creates the placeable for a bottom bar for the passed contract.
        /// </summary>
        /// <param name="contract"> The contract that is shown on the bottom bar </param>
        public ContractBottomBarPlaceable(Contract.Contract contract) : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Contract Bottom Bar.prefab")
        {
            ShownContract = contract;
        }

        public void ShowContract()
        {
            // The false argument is passed through to ShowContracts unchanged.
            Ctx.Deps.MenuController.ShowContracts(ShownContract, false);
        }
    }
}
