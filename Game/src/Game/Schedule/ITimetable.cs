using System;
using System.Collections.Generic;
using Game.Contract;
using Game.Train;

namespace Game.Schedule
{
    public interface ITimetable
    {
        void AddTrain(Train.Train scheduledTrain);
        void SetTrains(IEnumerable<Train.Train> levelScheduledTrains);

        //triggered while next contract is generated and current train is deleted
        //optional predicate invoked for filtering only a subset of a contract that is about to be deleted
        //used by Hobs, to prepare trains for the seconds leg of a hobs execution loop.
        void RemoveTrainsByContract(Contract.Contract contract, Predicate<Train.Train> predicate = null);

        //see caller for the why
        void RemoveCancelledTrain(Train.Train scheduledTrain);
        int TrainsToDispatchCount();
        void Clear();
        IEnumerable<Train.Train> ByContractLeg(ContractLeg contractLeg);
        /// <summary>
        /// GetScheduledTrains returns a copy, while GetScheduledTrainsNoCopy exposes the live list,
        /// which must not be changed by callers that iterate it.
        /// </summary>
        List<Train.Train> GetScheduledTrains();
        int GetScheduledTrainsCount();
        List<Train.Train> GetScheduledTrainsNoCopy();
        /// <summary>
        /// Unlike GetNextTrainToPrepare, this removes the returned train from the timetable.
        /// </summary>
        Train.Train RetrieveAndRemoveNextTrainToPrepare(TimeSpan timeOfDay);
        void RemoveSpawnedTrain(Train.Train train);
        TimeSpan Duration();
        void RemovePlatformlessTrains();
        void ConvertTrainsToWavesSchedule();
        /// <summary>
        /// By default returns up to 3 upcoming trains; fromTime defaults to null.
        /// </summary>
        IEnumerable<Train.Train> GetNextTrainToPrepare(int num = 3, TimeSpan? fromTime = null);
        IEnumerable<Train.Train> GetScheduledTrainsEnumerable();
    }
}
