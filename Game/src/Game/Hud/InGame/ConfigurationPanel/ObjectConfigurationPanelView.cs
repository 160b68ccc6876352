
/*
 * Moves the model's detail panel under content and stretches it to fill content exactly.
 */
using UnityEngine;

namespace Game.Hud.InGame.ConfigurationPanel
{

public class ObjectConfigurationPanelView : ConfigurationPanelView
{
[SerializeField]
private RectTransform content;

private ObjectConfigurationPanelModel objectConfigurationPanelModel;

public override void Init(ConfigurationPanelModel model)
{
base.Init(model);

objectConfigurationPanelModel = model as ObjectConfigurationPanelModel;
// Anchors from zero to one, together with a zero sizeDelta and a zero anchored position, make the
// panel the same size as content with no offset.
var shownDetailPanel = objectConfigurationPanelModel.ShownDetailPanel;
RectTransform shownDetailPanelTransform = shownDetailPanel.RectTransform;
shownDetailPanelTransform.SetParent(content);
shownDetailPanelTransform.localScale = Vector3.one;
shownDetailPanelTransform.anchoredPosition = Vector2.zero;
shownDetailPanelTransform.anchorMin = Vector2.zero;
shownDetailPanelTransform.anchorMax = Vector2.one;
shownDetailPanelTransform.sizeDelta = Vector2.zero;
}
}
}
