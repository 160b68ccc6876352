/*
 * Immutable value pairing the two wall endpoints with a bending line that holds the grid points of
 * the wall path.
 */
using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Wall
{
    public struct WallToBuild
    {
        private readonly WallEndpoint origin;
        private readonly WallEndpoint destination;
        private readonly BendingLine bendingLine;
        
        public WallEndpoint Origin => origin;
        public WallEndpoint Destination => destination;
        public IEnumerable<Vector2> BendingGridPoints => bendingLine.BendingGridPoints;

        public WallToBuild(WallEndpoint origin, WallEndpoint destination, List<Vector2> bendingGridPoints)
        {
            this.origin = origin;
            this.destination = destination;
            bendingLine = new BendingLine
            {
                BendingGridPoints = bendingGridPoints
            };
        }
    }
}
