/*
 * Exposes the line of points a placeable uses for collision.
 */
using UnityEngine;

namespace Game.Placeables
{
    public interface ICollisionLinePlaceable
    {
        Vector3[] CollidingLine { get; }
    }
}
