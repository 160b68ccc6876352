/*
 * Exposes the grid points of a bending connection and its bending line.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Railroad
{
    public interface IBendingConnection
    {
        List<Vector2> BendingGridPoints { get; }
        BendingLine BendingLine { get; }
    }
}
