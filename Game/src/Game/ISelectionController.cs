/*
 * Contract for click selection. Trains are selected and deselected, and stations and nodes are
 * passed in for selection checks. A pick mode reports the chosen station, connection or semaphore,
 * with a bool, to the callback supplied, and StopSelecting leaves that mode.
 */
using System;
using Game.Train;
using Game.Railroad;
using Game.Hints;

namespace Game
{
  public interface ISelectionController
  {
    bool SelectionActive { get; }
    bool IsSelectingStation { get; }
    bool CheckAndExecuteSelection(Node boardNode);
    bool CheckAndExecuteSelection(Station station);
    bool StationClicked(Station station);
    bool SelectTrain(Train.Train trainToSelect);
    bool DeselectTrain();
    void DeselectAllTrains();
    Train.Train SelectedTrain { get; }

    /// <summary>
    /// The callback receives the chosen item and a bool. highlight defaults to true.
    /// </summary>
    void SetSelectingStation(Action<Station, bool> action, bool highlight = true);
    void SetSelectingConnection(Action<Connection, bool> action, bool destinationsOnly = true);
    void SetSelectingSemaphore(Action<Node, bool> action, bool highlight = true);
    void StopSelecting();
  }
}
