/*
 * Defines the manual signal as a buildable and inventory item: its id, localization keys, icon,
 * price of 2000 and zero upkeep. It is researched from the start and has no unlocking research,
 * and its prefab loads through the addressable base class. On registration it maps the Semaphore
 * type to its node and detail panel prefabs. It creates ManualSignalBuilder instances and may only
 * rebuild Manual semaphores.
 */
using Game.Railroad;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Context;
using UnityEngine;

namespace Game.Building.Signal
{
    public class ManualSignalItem : AddressableLoadingBuildingItem<ManualSignalBuilder>
    {
        public override string Id => "manualSignal";

        protected override string LsKey => "buttons_build_signal_manual_title";

        protected override string LsDescriptionTitleKey => "building_item_manual_signal_description_title";

        protected override string LsDescriptionTextKey => "building_item_manual_signal_description_text";

        public override BuildingCategory Category => BuildingCategory.Signals;

        public override string FontIcon => "\uE010";

        public override string ContextVideo => null;
        public override string ContextImage => null;

        public override int? BuyPrice => 2000;

        public override int? Upkeep => 0;

        /// <summary>
        /// Always researched, so UnlockedBy is null: nothing needs unlocking.
        /// </summary>
        public override bool IsResearched => true;

        public override List<ResearchController.Research> UnlockedBy => null;

        public override bool IsConstructionMenuItem => true;

        public override bool IsAvailableInGame => true;

        public override bool IsInventoryItem => true;

        protected override string PrefabAddress => "Assets/Prefabs/Manual Semaphore Prefab.prefab";

        public override void OnRegistration()
        {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Semaphore), PrefabAddress);
            Ctx.Deps.DetailPanelController.RegisterPrefab(typeof(Semaphore),
                "Assets/Prefabs/UI/Blocks/Node Panel/Semaphore Detail.prefab");
        }

        /// <summary>
        /// A null builder from the base passes through as null; a builder of another type would
        /// fail the explicit cast.
        /// </summary>
        public override async Task<IBuilder> CreateBuilder(Transform parent)
        {
            var builder = (ManualSignalBuilder)await base.CreateBuilder(parent);
            if (builder == null)
            {
                return null;
            }

            return builder;
        }

        /// <summary>
        /// Non-semaphores give a null type, which never equals Manual, so they return false.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            return (modelObject as Semaphore)?.Type == Semaphore.SemaphoreType.Manual;
        }
    }
}
