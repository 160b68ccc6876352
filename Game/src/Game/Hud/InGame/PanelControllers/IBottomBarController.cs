using Game.Hud.InGame.BottomBar;

namespace Game.Hud.InGame.PanelControllers
{
    /// Manage Bottom Bar
    public interface IBottomBarController
    {
        /// <summary>
        /// The model currently shown, if any.
        /// </summary>
        BottomBarPlaceable ActiveBottomBar { get; }

        /// <summary>
        /// The bar's height, for layouts that must keep clear of it.
        /// </summary>
        float BottomBarHeight { get; }

        /// This should not result in shown UI elements unless bottomBarModel is not empty
        void ShowBottomBar(BottomBarPlaceable model);

        /// This should result in UI elements being hidden
        void Clear();
    }
}
