/*
 * Contract for building routes between signals. A semaphore or connection is selected for a route,
 * possible destinations are gathered from a semaphore, an auto-signal sensor or a station,
 * candidate paths can be cycled by an int input, and a Path is created from a semaphore to a
 * connection. The selected semaphore and the train selected for spawning are exposed read-only,
 * and ClearSelection and Clear reset state.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game
{
  using Train;
  using Railroad.Sensor;

  public interface IRoutingController
  {
    Semaphore SelectedSemaphore { get; }
    Train.Train TrainSelectedToSpawn { get; }

    void TrainSelectedForSpawn(Train.Train train);

    /// <summary>
    /// The semaphore overload returns nothing, while the connection overload below returns a bool.
    /// </summary>
    void NodeSelectedForRoute(Semaphore newSelectedSemaphore);

    void ConnectionPreselectedForRoute(Connection connection);
    bool NodeSelectedForRoute(Connection connection);

    /// <summary>
    /// The allocating signal can be found either from a start point plus the connections it heads
    /// from, or from a single connection.
    /// </summary>
    Semaphore FindAllocatingSignal(Point start, Connection[] headingFromConnections);
    Semaphore FindAllocatingSignal(Connection connection);

    /// <summary>
    /// shunting must be given, while perpetual defaults to false.
    /// </summary>
    Path CreatePath(Semaphore semaphore, Connection connection, bool shunting, bool perpetual = false);

    void ClearSelection(bool notify = false);
    void Clear();
    /// <summary>
    /// Each source overload takes allowNonFreeNodes, which defaults to false.
    /// </summary>
    void AddPossibleDestinations(Semaphore semaphore, bool allowNonFreeNodes = false);
    void AddPossibleDestinations(AutoSignalSensor sensor, bool allowNonFreeNodes = false);
    void AddPossibleDestinations(Station station, bool allowNonFreeNodes = false);
    void DeletePathFromSemaphore(Semaphore semaphore);
    void CyclePossiblePaths(int input);
    List<Node> GetPossibleDestinations();
    bool IsPossibleDestination(Connection connection);
    bool HasToCreatePerpetualRoute();
    Path GetPathToConnection(Connection connection, Semaphore semaphore);
  }
}
