/*
 * Stores a wall as bending grid points held by its BendingLine, keeps the board object's points
 * and the name in step, and hands splitting and segment lookup to the line.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Wall
{
    public class Wall : IModelObject, IBendingConnection
    {
        public bool BuiltFromInventory  { get; set; }
        public IBoardObject BoardObject { get; set; }
        
        /// <summary>
        /// Builds a new two-element array on each read, so the point list must not be empty.
        /// </summary>
        public Vector2[] EndPointGridPoints => new[] {BendingGridPoints.First(), BendingGridPoints.Last()};
        
        public List<Vector2> BendingGridPoints
        {
            get => BendingLine.BendingGridPoints;
            set
            {
                BendingLine.BendingGridPoints = value;
                BoardWall.SetBendingGridPoints(value);
                CreateName();
            }
        }

        public BendingLine BendingLine { get; } = new BendingLine();
        
        private string name;
        public string Name => name;
        public string FriendlyName => name;

        // A wall has no model-object save data; it is sent over the network by reference only.
        public ISavedModelObjectData GetSavedModelObjectData() => null;

        public void SetNameAfterLoad(string name) => this.name = name;

        /// <summary>
        /// Sets the line directly rather than through BendingGridPoints, whose setter would reach
        /// BoardWall before any board object is set.
        /// </summary>
        public Wall(List<Vector2> bendingGridPoints)
        {
            BendingLine.BendingGridPoints = bendingGridPoints;
            CreateName();
        }
        
        /// <summary>
        /// Extends the nearer end and sends ties to the front: for (0,0) to (5,0), adding (6,0) is
        /// 1 from the end and 6 from the start, so it is appended.
        /// </summary>
        public void AddPoint(Vector2 point)
        {
            if ((EndPointGridPoints.Last() - point).magnitude < (EndPointGridPoints.First() - point).magnitude)
            {
                BendingGridPoints.Add(point);
            }
            else
            {
                BendingGridPoints.Insert(0, point);
            }
            BoardWall.SetBendingGridPoints(BendingGridPoints);
        }

        /// <summary>
        /// Null when no board object is set or it is not a BoardWall.
        /// </summary>
        private BoardWall BoardWall => BoardObject as BoardWall;

        public void SplitBendingGridPoints(Vector2 splitPoint1, Vector2 splitPoint2, out List<Vector2> bendingGridPoints1, out List<Vector2> bendingGridPoints2)
        {
            BendingLine.SplitBendingGridPoints(splitPoint1, splitPoint2, out bendingGridPoints1, out bendingGridPoints2);
        }

        public int FindSegmentContaining(Vector2 gridPoint)
        {
            return BendingLine.FindSegmentContaining(gridPoint);
        }

        /// <summary>
        /// End points (0,0) and (5,0) give "Wall:0,0-5,0", which is copied to the board wall when
        /// one is attached.
        /// </summary>
        private void CreateName()
        {
            name = $"Wall:{EndPointGridPoints[0].x},{EndPointGridPoints[0].y}-{EndPointGridPoints[1].x},{EndPointGridPoints[1].y}";
            if (BoardWall != null)
            {
                BoardWall.name = name;
            }
        }

        public override string ToString()
        {
            return name;
        }
    }
}
