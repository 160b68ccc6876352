using System;
using Game.Board;
using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game
{
  /// <summary>
  /// Contract for the registry of board nodes, looked up by object or name.
  /// </summary>
  public interface INodeRepository
  {
    /// <summary>
    /// Shows whether the contents came from loading a save.
    /// </summary>
    bool InitializedByLoad { get; }

    /// <summary>
    /// Connects a node type to the prefab address used to create it.
    /// </summary>
    void RegisterPrefab(Type type, string prefabAddress);

    Node GetNodeByName(string nodeName);
    bool Contains(Node node);
    bool Contains(string nodeName);
    void AddNode(Node node);
    void RemoveNode(Node node);
    void Clear();

    List<Node> GetNodes();
    List<Semaphore> GetSemaphores();
    List<CoachYard> GetCoachYards();
    List<AutoBlock> GetAutoBlocks();
    List<MaintenanceDepot> GetMaintenanceDepots();
    /// <summary>
    /// The connection whose line passes through a grid cell (a grid point or the midpoint of two
    /// neighbouring ones); an end point, shared with neighbours, answers only when no line passes
    /// through it.
    /// </summary>
    Connection GetConnectionAt(Vector2 cell);
    /// <summary>
    /// Gives the placeable that belongs to a node.
    /// </summary>
    RailroadNodePlaceable GetPlaceable(Node node);
  }
}
