namespace Game.Hud.InGame.ConfigurationPanel
{

/// <summary>
/// Model for a configuration panel that hosts a detail panel for any object.
/// </summary>
public class ObjectConfigurationPanelModel : ConfigurationPanelModel
{
public Panels.DetailPanel ShownDetailPanel { get; private set; }
public object ShownObject { get; private set; }

public ObjectConfigurationPanelModel(Panels.DetailPanel shownDetailPanel, object detailPanelObject)
{
ShownDetailPanel = shownDetailPanel;
ShownObject = detailPanelObject;

// Pass the object to the detail panel. This will make sure the sprites are loaded etc.
shownDetailPanel.SetObjectToDisplay(detailPanelObject);
}
}
}
