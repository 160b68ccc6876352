/*
 * Configuration panel model that adds nothing to ConfigurationPanelModel.
 */
namespace Game.Hud.InGame.ConfigurationPanel
{
    public class InterfaceConfigurationPanelModel : ConfigurationPanelModel
    {
    }
}
