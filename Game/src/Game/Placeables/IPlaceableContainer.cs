/*
 * Lets a placeable expose the placeables nested inside it as a list.
 */
using System.Collections.Generic;

namespace Game.Placeables
{
    public interface IPlaceableContainer
    {
        List<IPlaceable> NestedPlaceables { get; }
    }
}
