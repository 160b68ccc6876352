using Game.Context;

namespace Game.Hud.InGame.ConfigurationPanel
{
    /// <summary>
    /// Base model of a configuration panel; HidePanel closes the panel it is shown in.
    /// </summary>
    public class ConfigurationPanelModel : IConfigurationPanelModel
    {
        public virtual void Cleanup()
        {
        }

        public void HidePanel()
        {
            Cleanup();
            Ctx.Deps.UI.ConfigurationPanelController.HideConfigurationPanel();
        }
    }
}
