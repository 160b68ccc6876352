/*
 * Hides or resizes the context panel, or shows it for a build button's item.
 */
namespace Game.Hud.InGame.PanelControllers
{
    public interface IContextPanelController
    {
        void HideContextPanel();
        void TogglePanelSize();
        void UpdateCollapseIcon();
        void ShowBuildButtonContextPanel(Building.IBuildingItem buildingItem);
    }
}
