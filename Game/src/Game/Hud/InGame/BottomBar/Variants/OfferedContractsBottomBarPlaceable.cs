namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Bottom bar shown with the offered contracts menu.
    /// </summary>
    public class OfferedContractsBottomBarPlaceable : BottomBarPlaceable
    {
        public OfferedContractsBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Offered Contracts Bottom Bar.prefab")
        {
        }
    }
}
