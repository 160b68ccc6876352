/*
 * Base for building items whose builder is a prefab instantiated through Addressables. Name and
 * description texts are built from the UI localization table and keys that derived classes
 * provide. CreateBuilder instantiates the prefab under the given parent, hides its board object,
 * parks it off the board and returns its TBuilder component.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Board;
using Game.Context;
using Game.Level;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Utils;

namespace Game.Building
{
    public abstract class AddressableLoadingBuildingItem<TBuilder> : IBuildingItem where TBuilder : IBuilder
    {
        public abstract string Id { get; }

        public CachedLocalizedString Name =>
            new((string)Ctx.Deps.LocalizationController.UiTableReference, LsKey);
        
        public CachedLocalizedString DescriptionTitle => new((string)Ctx.Deps.LocalizationController.UiTableReference,
            LsDescriptionTitleKey);
        
        public CachedLocalizedString DescriptionText => new((string)Ctx.Deps.LocalizationController.UiTableReference,
            LsDescriptionTextKey);

        protected abstract string LsKey { get; }
        protected abstract string LsDescriptionTitleKey { get; }
        protected abstract string LsDescriptionTextKey { get; }
        public abstract BuildingCategory Category { get; }
        public abstract string FontIcon { get; }
        public abstract string ContextVideo { get; }
        public abstract string ContextImage { get; }
        public abstract int? BuyPrice { get; }
        public abstract int? Upkeep { get; }
        public abstract bool IsResearched { get; }
        public abstract List<ResearchController.Research> UnlockedBy { get; }
        public abstract bool IsConstructionMenuItem { get; }
        public abstract bool IsAvailableInGame { get; }
        public abstract bool IsInventoryItem { get; }

        protected abstract string PrefabAddress { get; }

        public virtual int? ExclusionGroup => null;

        public virtual async Task<IBuilder> CreateBuilder(Transform parent)
        {
            // Items without a prefab address yield no builder, and callers receive null.
            if (PrefabAddress == null)
            {
                return null;
            }

            var gameObject = (GameObject)await Addressables.InstantiateAsync(PrefabAddress, parent);
            ((Highlightable)gameObject.GetComponent<IBoardObject>())?.Hide();
            // Grid point (-100, -100) is scaled to world space so the fresh builder sits away from
            // the playable board until it is placed.
            var notConstructedPosition = GameBoard.ScalePoint(new Vector2(-100, -100));
            gameObject.transform.position = notConstructedPosition;
            // Unity's GetComponent returns null if the prefab has no TBuilder component.
            return gameObject.GetComponent<TBuilder>();
        }

        public abstract bool CanBuild(IModelObject modelObject);

        public virtual void OnRegistration() 
        {
            /* optional derivative behaviour */
        }
        
    }

    /// <summary>
    /// Non-generic form for items whose builder needs no more specific type than IBuilder.
    /// </summary>
    public abstract class AddressableLoadingBuildingItem : AddressableLoadingBuildingItem<IBuilder>
    {
    }
}
