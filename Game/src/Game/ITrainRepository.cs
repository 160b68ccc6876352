/*
 * Holds the game's trains and looks them up by reporting number, uuid, type plus number, contract
 * or contract leg. A nested ITrainsFilter yields train and station-visit pairs for a station
 * within a time window. InvokeOnceAfterLoad registers an action against a train uuid.
 */
using System;
using Game.Contract;
using Game.Train;
using System.Collections.Generic;
using Game.Board;
using Game.Railroad;

namespace Game
{
  public interface ITrainRepository
  {
    ICollection<Train.Train> Trains { get; }
    void LocalizeTrainNames();
    BoardTrain GetTrainPrefab();
    GameBoard GameBoard { get; }
    void Clear();
    Train.Train GetTrainByReportingNumber(string com1010);
    Train.Train GetTrainByUuid(string uuid);
    Train.Train GetTrainByTypeAndNumber(TrainType trainType, int number);
    /// <summary>
    /// Because it is nested, this interface is named ITrainRepository.ITrainsFilter outside.
    /// Instances come from ProvideTrainsFilter, and OnDestroy is their teardown call.
    /// </summary>
    public interface ITrainsFilter
    {
      /// <summary>
      /// from and to are TimeSpan values bounding the window, and each result pairs a train with a
      /// station visit.
      /// </summary>
      IEnumerable<Tuple<Train.Train, Schedule.StationVisit>> Get(Station station, TimeSpan from, TimeSpan to);
      void OnDestroy();
    }
    IEnumerable<Train.Train> GetTrainsByContract(Contract.Contract contract);
    IEnumerable<Train.Train> GetTrainsByContractLeg(ContractLeg contractLeg);
    string GetRandomReportingNumber();

    ITrainsFilter ProvideTrainsFilter();
    void AddTrain(Train.Train train);
    void AddLoadedTrain(Train.Train train);
    void InvokeOnceAfterLoad(string uuid, Action<Train.Train> action);
    void Remove(Train.Train train);
    void RemoveAll(IEnumerable<Train.Train> scheduledForContract);
  }
}
