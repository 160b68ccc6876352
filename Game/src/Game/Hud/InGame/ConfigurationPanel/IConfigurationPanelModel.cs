/*
 * A configuration panel model that can clean up or hide its panel.
 */
namespace Game.Hud.InGame.ConfigurationPanel
{
    public interface IConfigurationPanelModel
    {
        void Cleanup();
        void HidePanel();
    }
}
