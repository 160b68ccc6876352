using Game.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.InGame.ConfigurationPanel
{
    /// <summary>
    /// Base view of a configuration panel: bound to its model by Init, and closed through the
    /// model by its close button.
    /// </summary>
    public class ConfigurationPanelView : AbstractUiView, IConfigurationPanelView
    {
        [SerializeField] private Selectable defaultFirstSelected;

        protected ConfigurationPanelModel Model { get; private set; }

        /// <summary>
        /// The control that controller navigation starts on.
        /// </summary>
        protected GameObject firstSelected => GetCalculatedFirstSelected();

        public virtual void Init(ConfigurationPanelModel model)
        {
            Model = model;
        }

        protected virtual GameObject GetCalculatedFirstSelected()
        {
            return defaultFirstSelected != null ? defaultFirstSelected.gameObject : null;
        }

        public void HideConfigurationPanelClicked()
        {
            if (Model != null)
            {
                Model.HidePanel();
            }
            else
            {
                Deps.UI.ConfigurationPanelController.HideConfigurationPanel();
            }
        }
    }
}
