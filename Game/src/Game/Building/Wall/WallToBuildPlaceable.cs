/*
 * Preview data for a wall being drawn, never saved. Its view reads Hidden, ModificationPossible
 * and the scaled bend points. Show swaps in new wall data and unhides it; Hide only sets the flag.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Wall
{
    public class WallToBuildPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private WallToBuild wallToBuild;
        public override bool ShouldBeSaved => false;
        /// <summary>
        /// First throws on an empty point sequence, so the wall data must hold at least one bend
        /// point.
        /// </summary>
        public Vector3 PlacingPosition => GameBoard.ScalePoint(wallToBuild.BendingGridPoints.First(), 0f);
        /// <summary>
        /// The wall can be modified only when both endpoints allow it.
        /// </summary>
        public bool ModificationPossible => wallToBuild.Origin.IsModificationPossible && wallToBuild.Destination.IsModificationPossible;
        public IEnumerable<Vector3> BendPointGridPoints => wallToBuild.BendingGridPoints.Select(v => GameBoard.ScalePoint(v, 2f));
        public bool Hidden { get; private set; }

        public WallToBuildPlaceable(WallToBuild wallToBuild) : base("Assets/Prefabs/Placeables/Building/Wall To Build View.prefab")
        {
            this.wallToBuild = wallToBuild;
        }
        
        public void Show(WallToBuild wallToBuild)
        {
            this.wallToBuild = wallToBuild;
            Hidden = false;
        }
        
        public void Hide()
        {
            Hidden = true;
        }
    }
}
