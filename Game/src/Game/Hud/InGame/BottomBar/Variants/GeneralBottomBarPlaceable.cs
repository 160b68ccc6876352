namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// The default bottom bar shown when nothing else is focused or open.
    /// </summary>
    public class GeneralBottomBarPlaceable : BottomBarPlaceable
    {
        public GeneralBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/General Bottom Bar.prefab")
        {
        }
    }
}
