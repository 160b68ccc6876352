namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Bottom bar shown while a focus view is active. Without an address it uses the shared focus
    /// bar; layouts with content of their own pass their prefab's address. Refresh redraws the
    /// view through its BoardPlaceable.
    /// </summary>
    public class FocusBottomBarPlaceable : BottomBarPlaceable
    {
        public FocusBottomBarPlaceable() : this("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Focus Bottom Bar.prefab")
        {
        }

        protected FocusBottomBarPlaceable(string address) : base(address)
        {
        }
    }
}
