namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// View of a focus bottom bar; subclasses redraw their content in Refresh, which the
    /// placeable calls whenever its state changes.
    /// </summary>
    public class FocusBottomBarView : BottomBarView
    {
    }
}
