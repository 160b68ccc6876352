/*
 * Stores walls and answers grid queries. It reports whether a wall sits at a point, given as a
 * Vector2 or as column and row, and whether a step from a point in a grid direction passes through
 * a wall. AddWall takes an updateCache flag defaulting to true, and WallUpdated and WallsUpdated
 * report changes to one wall or to all walls.
 */
using System.Collections.Generic;
using Game.Building.Wall;
using Game.Railroad;
using UnityEngine;

namespace Game
{
  using Building.Wall;
  using Board.Build;

  public interface IWallRepository
  {
    bool InitializedByLoad { get; }

    IEnumerable<Wall> GetWalls();
    bool ContainsWall(Wall wall);
    bool ContainsWallAt(Vector2 gridPoint);
    bool ContainsWallAt(int column, int row);
    /// <summary>
    /// The same test is offered for a Vector2 point or for an int column and row.
    /// </summary>
    bool IsThroughWall(Vector2 from, GridDirection direction);
    bool IsThroughWall(int fromColumn, int fromRow, GridDirection gridDirection);
    void RemoveWall(Wall item);
    void AddWall(Wall wall, bool updateCache = true);
    void WallUpdated(Wall wall);
    void WallsUpdated();
    void Clear();
  }
}
