/*
 * The build-menu entry for the dispatcher office: unlock rules, localisation keys, price, menu
 * flags and the prefab address. It can only build DispatcherOffice models.
 */
using System.Collections.Generic;
using Game.Building.Office;
using Game.Context;
using Game.Placeables;
using UnityEngine;

namespace Game.Building.DispatcherOffice
{
    public class DispatcherOfficeItem: AddressableLoadingBuildingItem
    {
        /// <summary>
        /// Either research unlocks the item. UrbanContracts alone does not, although
        /// DispatcherOffice also checks it when deciding whether contracts are possible.
        /// </summary>
        public override bool IsResearched => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.RegionalContracts) || 
                                             Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.OneTimeContractsFr);

        /// <summary>
        /// A new list is built on every read, so callers can change it without affecting later
        /// reads.
        /// </summary>
        public override List<ResearchController.Research> UnlockedBy => new()
        {
            ResearchController.Research.RegionalContracts, ResearchController.Research.OneTimeContractsFr
        };
        
        public override string Id => "dispatcherOffice";

        /// <summary>
        /// These three keys select the localised title and description texts.
        /// </summary>
        protected override string LsKey => "buttons_build_dispatcher_office_title";
        protected override string LsDescriptionTitleKey => "building_item_dispatcher_office_description_title";
        protected override string LsDescriptionTextKey => "building_item_dispatcher_office_description_text";
        public override BuildingCategory Category => BuildingCategory.Buildings;
        public override string FontIcon => "\uE012";
        public override string ContextVideo => "Sprites/upgrades/dispatcher-office.webm";
        public override string ContextImage => null;
        /// <summary>
        /// The item costs 10000 to buy and has an upkeep of 0.
        /// </summary>
        public override int? BuyPrice => 10000;
        public override int? Upkeep => 0;
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;
        /// <summary>
        /// This must match the address DispatcherOfficePlaceable passes to its base, or the item
        /// and the placed building would load different prefabs.
        /// </summary>
        protected override string PrefabAddress => "Assets/Prefabs/Building/DispatcherOffice/Dispatcher Office Prefab.prefab";

        /// <summary>
        /// The type test rejects every other office kind, including a null model.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject) => modelObject is DispatcherOffice;
    }
}
