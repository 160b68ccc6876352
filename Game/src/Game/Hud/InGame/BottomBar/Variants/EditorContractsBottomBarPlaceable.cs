namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// Bottom bar shown with the contracts menu in the editor.
    /// </summary>
    public class EditorContractsBottomBarPlaceable : BottomBarPlaceable
    {
        public EditorContractsBottomBarPlaceable() : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Editor Contracts Bottom Bar.prefab")
        {
        }
    }
}
