/*
 * Tracks placed walls and a 350 by 350 grid that marks every cell a wall's bending line passes
 * through; queries read the grid rather than the list. Adding or updating a wall marks its cells.
 * Removing a wall clears its cells unless the game board still reports a wall there, and
 * WallsUpdated rebuilds the grid from the list. Cells outside the grid count as walls. The nested
 * save classes store the wall shapes and the marked cells, restore both without recomputing the
 * grid, and place a game object for each wall in a coroutine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Board;
using Game.Board.Build;
using Game.Building.Wall;
using Game.Context;
using Game.Controller;
using Game.Placeables;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game
{
    public class WallRepository : AbstractController, IWallRepository
    {
        /// <summary>
        /// Walls in insertion order. Duplicates are not rejected.
        /// </summary>
        private readonly IList<Wall> walls = new List<Wall>();

        /// <summary>
        /// Indexed as [column, row]. Grid point coordinates are truncated to int, so 3.7 maps to
        /// index 3.
        /// </summary>
        private bool[,] wallsArray = new bool[350, 350];

        /// <summary>
        /// Set to true after LoadItems restores state from a save, and back to false by Clear.
        /// </summary>
        public bool InitializedByLoad { get; private set; }

        /// <summary>
        /// Pass updateCache as false when the grid is filled another way, as LoadItems does from
        /// the saved cells.
        /// </summary>
        public void AddWall(Wall wall, bool updateCache = true)
        {
            walls.Add(wall);
            if (!updateCache)
            {
                return;
            }

            WallUpdated(wall);
        }

        /// <summary>
        /// Marks each in-bounds cell of the wall's bending line and skips points outside the grid.
        /// This method only sets cells and never clears them.
        /// </summary>
        public void WallUpdated(Wall wall)
        {
            foreach (var gridPoint in wall.BendingLine.AllGridPoints)
            {
                int column = (int)gridPoint.x;
                int row = (int)gridPoint.y;
                if (OutsideBounds(column, row))
                {
                    continue;
                }

                wallsArray[column, row] = true;
            }
        }

        /// <summary>
        /// A full rebuild. Starting from an empty grid drops any cells left by walls that are no
        /// longer in the list.
        /// </summary>
        public void WallsUpdated()
        {
            InitializeWallArray();
            foreach (Wall wall in walls)
            {
                WallUpdated(wall);
            }
        }

        public bool ContainsWall(Wall wall)
        {
            return walls.Contains(wall);
        }

        public bool ContainsWallAt(Vector2 gridPoint)
        {
            var (gridX, gridY) = ((int)gridPoint.x, (int)gridPoint.y);
            return ContainsWallAt(gridX, gridY);
        }

        /// <summary>
        /// Out-of-range cells report a wall, so anything beyond the 350 by 350 area is treated as
        /// blocked.
        /// </summary>
        public bool ContainsWallAt(int column, int row)
        {
            if (OutsideBounds(column, row))
            {
                return true;
            }

            return wallsArray[column, row];
        }

        public bool IsThroughWall(Vector2 from, GridDirection direction)
        {
            var (fromColumn, fromRow) = ((int)from.x, (int)from.y);
            return IsThroughWall(fromColumn, fromRow, direction);
        }

        /// <summary>
        /// A step is blocked if the start cell is a wall. A straight step checks only the target
        /// cell. A diagonal step is blocked if the target is a wall or if both side cells are
        /// walls; for example, from (5,5) in direction (1,1) it is blocked when (6,6) is a wall or
        /// when both (5,6) and (6,5) are.
        /// </summary>
        public bool IsThroughWall(int fromColumn, int fromRow, GridDirection direction)
        {
            if (ContainsWallAt(fromColumn, fromRow))
            {
                return true;
            }

            var (column, row) = (direction.Column, direction.Row);
            if (column != 0 && row == 0 || column == 0 && row != 0)
            {
                return ContainsWallAt(fromColumn + column, fromRow + row);
            }

            bool ContainsDiagonalWall()
            {
                return ContainsWallAt(fromColumn + column, fromRow + row);
            }

            bool ContainsWallBetweenRowAndColumn()
            {
                return ContainsWallAt(fromColumn, fromRow + row) && ContainsWallAt(fromColumn + column, fromRow);
            }

            return ContainsDiagonalWall() || ContainsWallBetweenRowAndColumn();
        }

        /// <summary>
        /// A cell stays marked if the game board, queried with this wall's board object, still
        /// returns a BoardWall at that point.
        /// </summary>
        public void RemoveWall(Wall wall)
        {
            walls.Remove(wall);
            foreach (var point in wall.BendingLine.AllGridPoints)
            {
                if (Deps.GameBoard.GetObject<BoardWall>(point, (BoardWall)wall.BoardObject) != null)
                {
                    continue;
                }

                var (column, row) = ((int)point.x, (int)point.y);
                if (OutsideBounds(column, row))
                {
                    continue;
                }

                wallsArray[column, row] = false;
            }
        }

        public void Clear()
        {
            walls.Clear();
            InitializeWallArray();
            InitializedByLoad = false;
        }

        /// <summary>
        /// Both grid dimensions are 350, so the first dimension's length also bounds rows.
        /// </summary>
        private bool OutsideBounds(int column, int row)
        {
            if (column < 0 || column >= wallsArray.GetLength(0))
            {
                return true;
            }

            if (row < 0 || row >= wallsArray.GetLength(0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replacing the array clears every cell.
        /// </summary>
        private void InitializeWallArray()
        {
            wallsArray = new bool[350, 350];
        }

        public IEnumerable<Wall> GetWalls()
        {
            return walls;
        }

        // ReSharper disable once InconsistentNaming
        [Serializable]
        public class SavedWallFull
        {
            /// <summary>
            /// Keeps only the wall's bending grid points. Create builds a new Wall from them.
            /// </summary>
            private List<Vector2> bendingGridPoints;

            private SavedWallFull()
            {
                // Constructor needed for JsonConvert.DeserializeObject<SavedWallFull>(json);
            }

            public SavedWallFull(Wall wall)
            {
                bendingGridPoints = wall.BendingGridPoints;
            }

            public Wall Create()
            {
                return new Wall(bendingGridPoints);
            }
        }

        [Serializable]
        public class SavedWallRepository
        {
            private readonly List<SavedWallFull> walls;

            private readonly List<Vector2> wallGridPoints;

            private SavedWallRepository()
            {
                // Constructor needed for JsonConvert.DeserializeObject<SavedWallRepository>(json);
            }

            /// <summary>
            /// Records each wall's shape and every marked cell as a (column, row) vector, scanning
            /// one column at a time.
            /// </summary>
            public SavedWallRepository(WallRepository wallRepository)
            {
                walls = wallRepository.GetWalls().Select(wall => new SavedWallFull(wall)).ToList();
                wallGridPoints = new List<Vector2>();
                for (int i = 0; i < wallRepository.wallsArray.GetLength(0); i++)
                {
                    for (int j = 0; j < wallRepository.wallsArray.GetLength(1); j++)
                    {
                        if (!wallRepository.wallsArray[i, j])
                        {
                            continue;
                        }

                        wallGridPoints.Add(new Vector2(i, j));
                    }
                }
            }

            /// <summary>
            /// Walls are added without updating the grid, and then the saved cells are written back
            /// directly. The grid therefore matches the save rather than being recomputed from the
            /// shapes.
            /// </summary>
            public void LoadItems(WallRepository wallRepository)
            {
                foreach (var wall in walls)
                {
                    wallRepository.AddWall(wall.Create(), false);
                }

                foreach (var point in wallGridPoints)
                {
                    wallRepository.wallsArray[(int)point.x, (int)point.y] = true;
                }

                wallRepository.InitializedByLoad = true;
            }

            /// <summary>
            /// Starts a placement task for each wall in the given repository and yields until all
            /// of them have completed. IsCompleted is also true for faulted or cancelled tasks, so
            /// the coroutine resumes in those cases as well.
            /// </summary>
            public System.Collections.IEnumerator PlaceWalls(IWallRepository wallRepository)
            {
                var placingTasks = new List<Task<GameObject>>();
                foreach (var wall in wallRepository.GetWalls())
                {
                    var wallPlaceable = new WallPlaceable(wall);
                    placingTasks.Add(Ctx.Deps.PlaceableController.PlaceTask(wallPlaceable));
                }

                var allFinished = Task.WhenAll(placingTasks);
                yield return new WaitUntil(() => allFinished.IsCompleted);
            }
        }
    }
}
