using Game.Building;

namespace Game.Hud.InGame.ContextPanel.Variants
{
    /// <summary>
    /// Context panel model for the building item whose build button was chosen.
    /// </summary>
    public class BuildButtonContextPanelModel : ContextPanelModel
    {
        public IBuildingItem BuildingItem { get; }

        public BuildButtonContextPanelModel(IBuildingItem buildingItem)
        {
            BuildingItem = buildingItem;
        }
    }
}
