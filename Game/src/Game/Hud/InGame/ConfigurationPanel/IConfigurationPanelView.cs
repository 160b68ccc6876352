/*
 * A view bound to a configuration panel model that reacts to the hide click.
 */
using UnityEngine.UIElements;

namespace Game.Hud.InGame.ConfigurationPanel
{
    public interface IConfigurationPanelView
    {
        void Init(ConfigurationPanelModel model);

        void HideConfigurationPanelClicked();
    }
}
