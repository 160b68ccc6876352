/*
 * Moves a node's detail panel into this configuration panel and tells the node detail panels
 * container which node is shown.
 */
using Game.Hud.Detail.NodePanel;

using UnityEngine;

namespace Game.Hud.InGame.ConfigurationPanel
{
    public class NodeConfigurationPanelView : ConfigurationPanelView
    {
        [SerializeField]
        private RectTransform content;
        [SerializeField]
        private NodeDetailPanelsContainer nodeDetailPanelsContainer;

        private NodeConfigurationPanelModel nodeConfigurationPanelModel;

        public override void Init(ConfigurationPanelModel model)
        {
            base.Init(model);

            // The model must be a NodeConfigurationPanelModel. Its detail panel is reparented
            // under content, and its scale is reset to one so it keeps no scale from its previous
            // parent.
            nodeConfigurationPanelModel = model as NodeConfigurationPanelModel;
            var shownDetailPanelTransform = nodeConfigurationPanelModel.ShownDetailPanel.RectTransform as Transform;
            shownDetailPanelTransform.SetParent(content);
            shownDetailPanelTransform.localScale = Vector3.one;

            nodeDetailPanelsContainer.OnNodeDetailShown(nodeConfigurationPanelModel.ShownNode);
        }
    }
}
