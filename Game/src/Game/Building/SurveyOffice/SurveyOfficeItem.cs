/*
 * Building item for the survey office: always researched, free with no upkeep, kept out of the
 * construction menu, the game and the inventory, and loaded from an addressable prefab.
 */
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.SurveyOffice
{
    public class SurveyOfficeItem: AddressableLoadingBuildingItem
    {
        public override bool IsResearched => true;
        /// <summary>
        /// A new empty list on each read, so nothing unlocks it.
        /// </summary>
        public override System.Collections.Generic.List<ResearchController.Research> UnlockedBy => new();
        public override string Id => "SurveyOffice";
        protected override string LsKey => "buttons_build_survey_office_title";
        protected override string LsDescriptionTitleKey => "building_item_survey_office_description_title";
        protected override string LsDescriptionTextKey => "building_item_survey_office_description_text";
        public override BuildingCategory Category => BuildingCategory.Buildings;
        public override string FontIcon => "\uE054";
        public override string ContextVideo => null;
        public override string ContextImage => null;
        /// <summary>
        /// Zero price and zero upkeep, so building or keeping it costs nothing.
        /// </summary>
        public override int? BuyPrice => 0;
        public override int? Upkeep => 0;
        public override bool IsConstructionMenuItem => false;
        public override bool IsAvailableInGame => false;
        public override bool IsInventoryItem => false;
        protected override string PrefabAddress => "Assets/Prefabs/Building/SurveyOffice/Survey Office Prefab.prefab";

        /// <summary>
        /// Accepts only survey office model objects; anything else, including null, returns false.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            return modelObject is SurveyOffice;
        }
    }
}
