namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// The representation of a bottom bar that shows information
    /// about all currently active contracts.
    /// </summary>
    public class ActiveContractsBottomBarPlaceable : BottomBarPlaceable
    {
        /// <summary>
        /// The constructor only passes the prefab path. Pooling and height come from the base.
        /// </summary>
        public ActiveContractsBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Active Contracts Bottom Bar.prefab")
        {
        }
    }
}
