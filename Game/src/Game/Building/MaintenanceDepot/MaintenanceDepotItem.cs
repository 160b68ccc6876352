/*
 * Describes the maintenance depot as a researchable inventory item in the Buildings category. Its
 * price comes from the maintenance balance profile. It is available only with the Expect Delays
 * DLC, and outside the editor it also depends on the level's start setting. Registration links
 * both the entry type and the depot type to their prefab addresses, so the node repository can
 * instantiate either one.
 */
#nullable enable

using System.Collections.Generic;
using Game.Context;
using Game.Railroad;

namespace Game.Building.MaintenanceDepot {
    public class MaintenanceDepotItem : AddressableLoadingBuildingItem {
        public override string Id => "maintenanceDepot";

        protected override string LsKey => "buttons_build_maintenancedepot_title";
        protected override string LsDescriptionTitleKey => "building_item_maintenance_depot_description_title";
        protected override string LsDescriptionTextKey => "building_item_maintenance_depot_description_text";
        public override BuildingCategory Category => BuildingCategory.Buildings;
        public override string FontIcon => "\uE2D1";

        public override string? ContextVideo => null;
        public override string? ContextImage => null;

        /// <summary>
        /// Read from the balance profile on every access, so the price always reflects the current
        /// profile.
        /// </summary>
        public override int? BuyPrice => Ctx.Deps.MaintenanceBalanceProfile.DepotCost;
        public override int? Upkeep => null;

        public override bool IsResearched => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.MaintenanceDepot);

        public override List<ResearchController.Research> UnlockedBy => new() { ResearchController.Research.MaintenanceDepot };

        public override bool IsConstructionMenuItem => true;

        public override bool IsAvailableInGame {
            get {
                // Without the DLC the item is never available. With the DLC it is always available
                // in the editor; in other modes it follows ExpectDelaysEnabled, and missing start
                // settings count as disabled.
                if (Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays)) {
                    if (Ctx.Deps.CurrentMode != GameMode.Editor) {
                        return Ctx.Deps.LevelController.StartSettings?.ExpectDelaysEnabled ?? false;
                    }
                    return true;
                }
                return false;
            }
        }

        public override bool IsInventoryItem => true;

        protected override string PrefabAddress => "Assets/Prefabs/Maintenance Depot Entry Prefab.prefab";

        public override void OnRegistration() {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(MaintenanceDepotEntry), this.PrefabAddress);
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Game.MaintenanceDepot), "Assets/Prefabs/Maintenance Depot Prefab.prefab");
        }

        public override bool CanBuild(IModelObject modelObject) {
            // Accepts both model types registered in OnRegistration, so the depot and its entry
            // are both handled by this item.
            return modelObject is Game.MaintenanceDepot || modelObject is MaintenanceDepotEntry;
        }
    }
}
