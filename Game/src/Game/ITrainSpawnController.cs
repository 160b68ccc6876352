/*
 * Contract for putting trains on the board and taking them off. A train is spawned on a track, on
 * a station track given by number, in a coach yard, or as a free locomotive. Trains that cannot
 * spawn yet are held in waiting lists with icons and spawned later. A train instance can be
 * disposed, or reused by a new one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
  using Board;
  using Train;
  using Railroad;

  public interface ITrainSpawnController
  {
    /// <summary>
    /// reusedBy defaults to null.
    /// </summary>
    void DisposeTrain(Train.Train train, Train.Train reusedBy = null);
    void SpawnTrain(Train.Train train, Connection trackToPut);
    void SpawnManuallyAcceptedTrainInStation(Train.Train train, int trackNr);
    /// <summary>
    /// pushing is a three-state flag (true, false or null) and defaults to null.
    /// </summary>
    void SpawnTrainInCoachYard(Train.Train train, CoachYard stationCoachYard, bool? pushing = null);
    List<Train.Train> TrainsOnBoard { get; }
    List<Train.Train> WaitingTrains { get; }
    TrainSpawnController.WaitingToSpawnList WaitingToSpawn { get; }

    void SpawnWaiting();
    void SpawnFromTimetable();

    void AutoDispatchFromCoachYard();
    void Clear();
    void SpawnLoadedTrain(Train.Train locoTrain);

    /// <summary>
    /// Takes a predicate over trains alongside the contract, and returns the trains as an
    /// IEnumerable.
    /// </summary>
    IEnumerable<Train.Train> RemoveWaitingByContract(Contract.Contract contract,
                                               System.Predicate<Train.Train> predicate);
    BoardTrain CreateBoardTrain(Train.Train train);
    Train.Train SpawnFreeLocomotive(Track nextTo, RailroadDirection inDirection);
    void PlaceWaitingTrainIcon(Train.Train train);
    void CreateMissingWaitingTrainIcons();
    void ReuseTrain(Train.Train oldTrainInstance, Train.Train newTrainInstance);
  }
}
