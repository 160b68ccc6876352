/*
 * Describes the coach yard building item, listed under Buildings, priced at 50000 with an upkeep
 * of 10000 and kept as an inventory item. It counts as researched when either UrbanContracts or
 * RegCoachYardStabling is done, and UnlockedBy lists the same two. Registration binds the entry
 * and the yard types to their own node prefabs and both to one shared details panel prefab.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.CoachYard
{
    public class CoachYardItem : AddressableLoadingBuildingItem
    {
        public override String Id => "coachYard";

        protected override String LsKey => "buttons_build_coachyard_title";
        protected override String LsDescriptionTitleKey => "building_item_coach_yard_description_title";
        protected override String LsDescriptionTextKey => "building_item_coach_yard_description_text";

        public override BuildingCategory Category => BuildingCategory.Buildings;

        public override string FontIcon => "\ue004";
        public override string ContextVideo => "Sprites/upgrades/coach-yard.webm";
        public override string ContextImage => null;

        public override int? BuyPrice => 50000;
        public override int? Upkeep => 10000;

        /// <summary>
        /// Either research alone is enough; neither is required on its own.
        /// </summary>
        public override bool IsResearched => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research
                                                 .UrbanContracts) ||
                                             Ctx.Deps.ResearchController.HasResearched(ResearchController.Research
                                                 .RegCoachYardStabling);

        public override List<ResearchController.Research> UnlockedBy => new List<ResearchController.Research>
        {
            ResearchController.Research.UrbanContracts,
            ResearchController.Research.RegCoachYardStabling
        };

        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem { get; } = true;

        protected override String PrefabAddress => "Assets/Prefabs/Coach Yard Entry Prefab.prefab";

        public override void OnRegistration()
        {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(CoachYardEntry), PrefabAddress);
            // The yard is registered separately from its entry, because the board creates them as
            // distinct objects.
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(global::Game.CoachYard),
                "Assets/Prefabs/Coach Yard Prefab.prefab");
            Ctx.Deps.DetailPanelController.RegisterPrefab(typeof(CoachYardEntry),
                "Assets/Prefabs/UI/Blocks/Node Panel/Coach Yard Details Panel.prefab");
            Ctx.Deps.DetailPanelController.RegisterPrefab(typeof(global::Game.CoachYard),
                "Assets/Prefabs/UI/Blocks/Node Panel/Coach Yard Details Panel.prefab");
        }

        public override bool CanBuild(IModelObject modelObject)
        {
            // Accepts both the yard and its entry, so either part is handled as this item.
            return modelObject is global::Game.CoachYard || modelObject is CoachYardEntry;
        }
    }
}
