namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Bottom bar shown under the fullscreen hints panel.
    /// </summary>
    public class HintsBottomBarPlaceable : BottomBarPlaceable
    {
        public HintsBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Hints Bottom Bar.prefab")
        {
        }
    }
}
