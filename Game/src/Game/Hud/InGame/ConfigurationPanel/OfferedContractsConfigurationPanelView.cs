/*
 * Configuration panel view that adds nothing to ConfigurationPanelView.
 */
namespace Game.Hud.InGame.ConfigurationPanel
{
    public class OfferedContractsConfigurationPanelView : ConfigurationPanelView
    {
    }
}
