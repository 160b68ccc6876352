/*
 * A placeable that supplies its own placing position, which the position-less PlaceTask and
 * PlaceCoroutine overloads take.
 */
using UnityEngine;

namespace Game.Placeables
{
    public interface IAutoPositionPlaceable : IPlaceable
    {
        Vector3 PlacingPosition { get; }
    }
}
