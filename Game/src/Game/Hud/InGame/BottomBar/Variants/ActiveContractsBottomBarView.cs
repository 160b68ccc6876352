namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// The view of the bottom bar that shows the currently active contracts.
    /// </summary>
    public class ActiveContractsBottomBarView : BottomBarView
    {
    }
}
