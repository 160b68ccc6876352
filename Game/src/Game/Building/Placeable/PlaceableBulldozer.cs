/*
 * Removes placeables whose model object matches the board object under the cursor.
 */
using System.Linq;
using Game.Context;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Placeable
{
    public class PlaceableBulldozer<TModelObject, TBoardObject, TBuildablePlaceable, TBuildingItem> : AbstractBulldozer<TBoardObject, TBuildingItem>, IPriorityBulldozer
        where TModelObject : IModelObject
        where TBoardObject : IBoardObject
        where TBuildablePlaceable : BuildablePlaceable<TModelObject>
        where TBuildingItem : IBuildingItem
    {
        protected override Vector2 GridPoint => GetOwnPoint().GridPoint;

        protected override void PerformBulldozing()
        {
            // Every placeable of the given type that shares that model object is destroyed. ToList
            // collects the matches first, so Destroy runs only after the query has finished
            // enumerating.
            Ctx.Deps.PlaceableController.GetPlaceablesOfType<TBuildablePlaceable>().Where(
                placeable => placeable.ModelObject == GetOwnBoardObject().ModelObject).ToList()
                    .ForEach(placeable => placeable.Destroy());
        }
    }
}
