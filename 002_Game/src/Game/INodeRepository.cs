using System;
using Game.Board;
using System.Collections.Generic;
using Game.Railroad;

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
    /// <summary>
    /// Gives the placeable that belongs to a node.
    /// </summary>
    RailroadNodePlaceable GetPlaceable(Node node);
  }
}
