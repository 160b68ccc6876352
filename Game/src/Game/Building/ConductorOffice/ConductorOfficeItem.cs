/*
 * Defines the conductor office as a build menu and inventory item: its localization keys, media,
 * price, prefab address and which model objects it can build. It counts as researched from the
 * start, so its empty unlock list never gates it.
 */
using System.Collections.Generic;
using Game.Board.Build;
using Game.Building.Placeable;
using Game.Context;
using UnityEngine;

namespace Game.Building.ConductorOffice
{
    public class ConductorOfficeItem : AddressableLoadingBuildingItem
    {
        /// <summary>
        /// Always available, with no research that unlocks it.
        /// </summary>
        public override bool IsResearched => true;
        /// <summary>
        /// A new empty list is made on each access, so callers never share or change one instance.
        /// </summary>
        public override List<ResearchController.Research> UnlockedBy => new List<ResearchController.Research>();
        public override string Id                  => "ConductorOffice";
        protected override string LsKey            => "buttons_build_conductor_office_title";
        protected override string LsDescriptionTitleKey => "building_item_conductor_office_description_title";
        protected override string LsDescriptionTextKey => "building_item_conductor_office_description_text";
        public override BuildingCategory Category  => BuildingCategory.Buildings;
        public override string      FontIcon       => "\ue04d";
        public override string              ContextVideo   => "Sprites/upgrades/conductor-office.webm";
        /// <summary>
        /// No still image is given, so the video above is the only context media.
        /// </summary>
        public override string              ContextImage   => null;
        /// <summary>
        /// Costs 2000 once, with no upkeep.
        /// </summary>
        public override int?       BuyPrice       => 2000;
        /// <summary>
        /// Zero rather than null, so the upkeep is stated as none instead of left unset.
        /// </summary>
        public override int?       Upkeep         => 0;
        public override bool IsConstructionMenuItem  => true;
        public override bool       IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        protected override string           PrefabAddress  => "Assets/Prefabs/Building/ConductorOffice/Conductor Office Prefab.prefab";

        /// <summary>
        /// Only a ConductorOffice model can be built with this item.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            // A type test, so a null model object also returns false.
            return modelObject is ConductorOffice;
        }
    }
}
