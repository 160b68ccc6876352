/*
 * Fills the context panel for a building item from a BuildButtonContextPanelModel, showing its
 * icon glyph, price and localized texts.
 */
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.InGame.ContextPanel.Variants
{
    /// <summary>
    /// Shows the chosen building item: icon, name, price and description.
    /// </summary>
    public class BuildButtonContextPanelView : ContextPanelView
    {
        [SerializeField] private TextMeshProUGUI icon;
        [SerializeField] private TextMeshProUGUI itemName;
        [SerializeField] private TextMeshProUGUI price;
        [SerializeField] private TextMeshProUGUI descriptionTitle;
        [SerializeField] private TextMeshProUGUI description;

        public override void Init(ContextPanelModel model)
        {
            base.Init(model);
            var buildingItem = ((BuildButtonContextPanelModel)model).BuildingItem;

            icon.text = buildingItem.FontIcon;
            // A missing buy price is shown as zero money rather than left blank.
            price.text = StringUtils.Money(buildingItem.BuyPrice ?? 0);
            // Localized texts arrive through callbacks, so they may be set after Init returns.
            // Only the title and description pass through ReplaceHighlight; the name is shown as
            // given.
            buildingItem.Name.FillLocalizedString(text => itemName.text = text);
            buildingItem.DescriptionTitle.FillLocalizedString(text => descriptionTitle.text = StringUtils.ReplaceHighlight(text));
            buildingItem.DescriptionText.FillLocalizedString(text => description.text = StringUtils.ReplaceHighlight(text));
        }
    }
}
