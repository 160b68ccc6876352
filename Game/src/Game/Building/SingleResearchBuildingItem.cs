/*
 * Building item unlocked by exactly one research. The constructor wraps that research in a
 * one-element list, UnlockedBy returns that list, and IsResearched checks its first entry.
 * Subclasses must supply every other item property through the abstract overrides. The non-generic
 * variant fixes the builder type to IBuilder.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Placeables.Items;

namespace Game.Building
{
    public abstract class SingleResearchBuildingItem<TBuilder> : AddressableLoadingBuildingItem<TBuilder> where TBuilder : IBuilder
    {
        /// <summary>
        /// Holds the single research given to the constructor, and the same instance is returned by
        /// UnlockedBy.
        /// </summary>
        private readonly List<ResearchController.Research> research;

        public abstract override string Id { get; }
        public abstract override BuildingCategory Category { get; }
        public abstract override int? BuyPrice { get; }
        public abstract override bool IsConstructionMenuItem { get; }
        public abstract override bool IsAvailableInGame { get; }
        public abstract override bool IsInventoryItem { get; }
        protected abstract override string PrefabAddress { get; }

        public override bool IsResearched => Ctx.Deps.ResearchController.HasResearched(research[0]);

        public override List<ResearchController.Research> UnlockedBy => research;

        protected SingleResearchBuildingItem(ResearchController.Research research)
        {
            this.research = new() { research };
        }
    }

    public abstract class SingleResearchBuildingItem : SingleResearchBuildingItem<IBuilder>
    {
        protected SingleResearchBuildingItem(ResearchController.Research research) : base(research) { }
    }
}
