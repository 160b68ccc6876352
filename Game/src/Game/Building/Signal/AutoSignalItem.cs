/*
 * Defines the auto signal as a buildable and inventory item: its id, localization keys, icon,
 * context video, price of 5000 and zero upkeep. It stays locked until AutomaticRouting research is
 * done. On registration it maps the Semaphore type to its node prefab and detail panel prefab. It
 * creates AutoSignalBuilder instances and may only rebuild semaphores whose type is Auto.
 */
using Game.Context;
using Game.Railroad;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Building.Signal
{
    public class AutoSignalItem : SingleResearchBuildingItem<AutoSignalBuilder>
    {
        public override string Id => "autoSignal";

        protected override string LsKey => "buttons_build_signal_auto_title";

        protected override string LsDescriptionTitleKey => "building_item_auto_signal_description_title";

        protected override string LsDescriptionTextKey => "building_item_auto_signal_description_text";

        public override BuildingCategory Category => BuildingCategory.Signals;

        public override string FontIcon => "\uE00F";

        public override string ContextImage => null;

        public override string ContextVideo => "Sprites/upgrades/auto-routing.webm";

        public override int? BuyPrice => 5000;

        public override int? Upkeep => 0;

        /// <summary>
        /// Passing the research to the base gates this item behind AutomaticRouting.
        /// </summary>
        public AutoSignalItem() : base(ResearchController.Research.AutomaticRouting)
        {
        }

        public override bool IsConstructionMenuItem => true;

        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;

        protected override string PrefabAddress => "Assets/Prefabs/Auto Semaphore Prefab.prefab";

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
            var builder = (AutoSignalBuilder)await base.CreateBuilder(parent);
            if (builder == null)
            {
                return null;
            }

            return builder;
        }

        /// <summary>
        /// Non-semaphores give a null type, which never equals Auto, so they return false.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            return (modelObject as Semaphore)?.Type == Semaphore.SemaphoreType.Auto;
        }
    }
}
