/*
 * Supplies the ordered list of 3D points to be decorated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Board
{
    public interface ILineDecorated
    {
        List<Vector3> PointsToDecorate { get; }
    }
}
