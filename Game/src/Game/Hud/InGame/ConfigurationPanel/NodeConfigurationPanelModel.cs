using Game.Railroad;

namespace Game.Hud.InGame.ConfigurationPanel
{
/// <summary>
/// Model for a configuration panel that hosts a detail panel for a track node.
/// </summary>
public class NodeConfigurationPanelModel : ConfigurationPanelModel
{
public Panels.DetailPanel ShownDetailPanel { get; private set; }
public Node ShownNode { get; private set; }

/// <summary>
/// The detail panel is handed its object as soon as the model is built, before any view attaches
/// it.
/// </summary>
public NodeConfigurationPanelModel(Panels.DetailPanel shownDetailPanel, object detailPanelObject, Node shownNode)
{
ShownDetailPanel = shownDetailPanel;
ShownNode = shownNode;

// Pass the node to the detail panel. This will make sure the sprites are loaded etc.
shownDetailPanel.SetObjectToDisplay(detailPanelObject);
}
}
}
