/*
 * Creates the board object of a wall from its Wall model and links the two to each other. The
 * placing position comes from the first bend point, so the wall needs at least one.
 */
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Building.Wall
{
    public class WallPlaceable : ModelObjectPlaceable<Game.Building.Wall.Wall>
    {
        public WallPlaceable(Game.Building.Wall.Wall modelObject) : base(modelObject, "Assets/Prefabs/Wall Prefab.prefab")
        {
        }

        public override Vector3 PlacingPosition => GameBoard.ScalePoint(modelObject.BendingGridPoints[0], 0.5f);

        private BoardWall BoardWall => BoardPlaceable as BoardWall;

        protected override void Interlink()
        {
            modelObject.BoardObject = BoardWall;
            BoardWall.Wall = modelObject;
            BoardWall.SetBendingGridPoints(modelObject.BendingGridPoints);
            // Outside editor mode, the WallBulldozer component is removed from the placed wall, so
            // it is kept only in the editor.
            BoardWall.gameObject.isStatic = true;

            if (Ctx.Deps.CurrentMode != GameMode.Editor)
            {
                Object.Destroy(BoardWall.GetComponent<WallBulldozer>());
            }
        }
    }
}
