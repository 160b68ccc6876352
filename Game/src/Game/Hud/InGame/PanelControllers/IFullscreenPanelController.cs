using Game.Hud.InGame.FullscreenPanel.Variants;

namespace Game.Hud.InGame.PanelControllers
{
    //Called from PanelController and IInGameHud to Show and/or Hide screen panel
    public interface IFullscreenPanelController
    {
        HintsView HintsPanel { get; }

        /// <summary>
        /// Only one fullscreen panel type is named per call; the None value is meant for hiding.
        /// </summary>
        void ShowFullscreenPanel(FullscreenPanelController.FullscreenPanelType type);

        /// <param name="type">When type == none, all of the types are checked with fast-exit upon success.</param>
        bool HideFullscreenPanel(FullscreenPanelController.FullscreenPanelType type = FullscreenPanelController.FullscreenPanelType.None);

        bool IsFullscreenPanelShown(FullscreenPanelController.FullscreenPanelType type);

        bool FullscreenPanelActive { get; }
    }
}
