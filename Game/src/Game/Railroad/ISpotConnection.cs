/*
 * Exposes the grid point of a connection's spot.
 */
using UnityEngine;

namespace Game.Railroad
{
    public interface ISpotConnection
    {
        Vector2 SpotGridPoint { get; }
    }
}
