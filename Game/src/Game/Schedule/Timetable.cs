/*
 * Holds the trains still waiting to be prepared, sorted by PrepareTime from latest to earliest so
 * the next train due is always at the end of the list and can be removed cheaply. Adding or
 * replacing trains, or any schedule-change event, clears a sorted flag, and EnsureSorted re-sorts
 * lazily before reads that depend on order. While enabled, it listens for station removal and
 * platform bulldozing or relocation, and corrects contract schedules in response. SavedTimetable
 * stores trains as saved references, drops those that fail to resolve and re-sorts on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Level;
using Game.Railroad;
using Game.Train;
using Utils;

namespace Game.Schedule
{
    public class Timetable : AbstractController, ITimetable
    {
        /// <summary>
        /// After EnsureSorted the order is by PrepareTime descending: the latest is first and the
        /// earliest is last.
        /// </summary>
        private List<Train.Train> scheduledTrains = new List<Train.Train>();

        /// <summary>
        /// Every subscription made here has a matching removal in OnDisable; keep the two methods
        /// in step.
        /// </summary>
        protected void OnEnable()
        {
            Deps.EventManager.StartListening(Deps.EventManager.StationRemoved, StationRemoved, false);
            Deps.EventManager.PlatformBulldozed += OnPlatformBulldozed;
            Deps.EventManager.PlatformRelocated += OnPlatformRelocated;
            Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
        }

        protected void OnDisable()
        {
            Deps.EventManager.StopListening(Deps.EventManager.StationRemoved, StationRemoved);
            Deps.EventManager.PlatformBulldozed -= OnPlatformBulldozed;
            Deps.EventManager.PlatformRelocated -= OnPlatformRelocated;
            Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
        }
        
        /// <summary>
        /// The train goes into both this list and the repository. For rush-hour levels, one true
        /// entry per wave onset phase is appended, e.g. three phases add three; the entries are
        /// added after any existing ones rather than replacing them.
        /// </summary>
        public void AddTrain(Train.Train train)
        {
            scheduledTrains.Add(train);
            Deps.TrainRepository.AddTrain(train);
            sorted = false;

            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                train.WaveOnsetPhasePresence ??= new List<bool>();

                for (int i = 1; i <= Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.Count; i++)
                {
                    train.WaveOnsetPhasePresence.Add(true);
                }
            }
        }

        /// <summary>
        /// A null predicate matches every train of the contract. Matching trains are removed from
        /// this list and the repository, and waiting spawn trains are removed as well. The union
        /// ensures a train found in both groups is rejected and reported only once. Removal keeps
        /// the remaining order, so the sorted flag is left as it is.
        /// </summary>
        public void RemoveTrainsByContract(Contract.Contract contract, Predicate<Train.Train> predicate = null)
        {
            var toRemove = new HashSet<Train.Train>(scheduledTrains.Where(train =>
                Equals(train?.ContractLeg?.Contract, contract) && (predicate == null || predicate(train))));
            
            scheduledTrains.RemoveAll(toRemove.Contains);
            var removedFromSpawn = Ctx.Deps.GameControllers.TrainSpawnController.RemoveWaitingByContract(contract, predicate);
            
            Deps.TrainRepository.RemoveAll(toRemove);
            Deps.TrainRepository.RemoveAll(removedFromSpawn);
            
            toRemove.Union(removedFromSpawn)
                .ForEach(t =>
                {
                    t.ContractRejected();
                    Ctx.Deps.EventManager.TriggerTrainScheduleChanged(t, t.ScheduledVisits, t.ScheduledVisits.LastOrDefault()?.To);
                });
        }

        /// <summary>
        /// Drops every train whose PrepareTime is before timeOfDay and stops at the first one not
        /// yet due. The dropped trains leave this list but not the repository.
        /// </summary>
        public void RewindToTime(TimeSpan timeOfDay)
        {
            Train.Train train;
            do
            {
                train = RetrieveAndRemoveNextTrainToPrepare(timeOfDay);
            } while (train != null);
        }

        /// <summary>
        /// Only the last, and therefore earliest, train is checked, and it must be strictly
        /// earlier: PrepareTime 08:00 with timeOfDay 08:00 returns null.
        /// </summary>
        public Train.Train RetrieveAndRemoveNextTrainToPrepare(TimeSpan timeOfDay)
        {
            if (scheduledTrains.Count == 0)
            {
                return null;
            }

            EnsureSorted();

            var scheduledTrain = scheduledTrains.Last();
            if (scheduledTrain.PrepareTime.CompareTo(timeOfDay) < 0)
            {
                scheduledTrains.RemoveAt(scheduledTrains.Count - 1);
                return scheduledTrain;
            }

            return null;
        }

        /// <summary>
        /// Reverse turns the latest-first order into earliest-first, so num = 3 yields the three
        /// soonest trains. With fromTime, only trains whose first scheduled visit has a station and
        /// starts at or after that time are considered.
        /// </summary>
        public IEnumerable<Train.Train> GetNextTrainToPrepare(int num = 3, TimeSpan? fromTime = null)
        {
            EnsureSorted();
            IEnumerable<Train.Train> trains = scheduledTrains.AsEnumerable();
            if (!fromTime.HasValue)
            {
                return trains.Reverse().Take(num);
            }
            return trains
                .Where(train => train.FirstScheduled?.Station != null && train.FirstScheduled.From >= fromTime)
                .Reverse()
                .Take(num);
        }

        /// <summary>
        /// Lazily evaluated over the live list in latest-first order.
        /// </summary>
        public IEnumerable<Train.Train> ByContractLeg(ContractLeg contractLeg)
        {
            EnsureSorted();
            return scheduledTrains.Where(scheduledTrain =>
                scheduledTrain.ContractLeg != null && scheduledTrain.ContractLeg.Equals(contractLeg));
        }

        public void Clear()
        {
            scheduledTrains.Clear();
            sorted = false;
        }

        public void SetTrains(IEnumerable<Train.Train> levelScheduledTrains)
        {
            // Copies the input so the caller's collection is not shared.
            scheduledTrains = new List<Train.Train>(levelScheduledTrains);
            sorted = false;
        }

        /// <summary>
        /// False by default, so the first read sorts the list.
        /// </summary>
        private bool sorted;

        private void EnsureSorted()
        {
            if (sorted)
            {
                return;
            }


            // Only in editor mode are trains without a first scheduled visit set aside and
            // appended after the sorted ones, keeping their relative order. Note that List.Sort is
            // unstable, so trains with equal PrepareTime may swap places.
            if (Deps.CurrentMode == GameMode.Editor)
            {
                // This is to ensure trains without schedule have a consistent position in list, and they are not
                // lost by the sorting.
                var incompleteScheduledTrains = new List<Train.Train>();
                var scheduledTrainsWithoutIncomplete = new List<Train.Train>();
                scheduledTrains.ForEach(train =>
                {
                    if (train.FirstScheduled == null)
                    {
                        incompleteScheduledTrains.Add(train);
                    }
                    else
                    {
                        scheduledTrainsWithoutIncomplete.Add(train);
                    }
                });
                
                // Comparing t2 to t1 sorts descending: 09:00, 08:00, 10:00 becomes 10:00, 09:00,
                // 08:00, so 08:00 is retrieved first.
                scheduledTrainsWithoutIncomplete.Sort(
                    (t1, t2) => t2.PrepareTime.CompareTo(t1.PrepareTime));
                
                scheduledTrainsWithoutIncomplete.AddRange(incompleteScheduledTrains);
                scheduledTrains = scheduledTrainsWithoutIncomplete;
            }
            else
            {
                scheduledTrains.Sort(
                    (t1, t2) => t2.PrepareTime.CompareTo(t1.PrepareTime));
            }

            sorted = true;
        }

        private TimeSpan? LastDispatched = null;

        public int TrainsToDispatchCount()
        {
            // Counts trains still scheduled, on-board trains in the repository that are not ad
            // hoc, and trains waiting in the spawn controller.
            return scheduledTrains.Count +
                   Deps.TrainRepository.Trains.Count(train => train.OnBoard && !train.AdHoc) +
                   Deps.GameControllers.TrainSpawnController.WaitingTrains.Count();
        }

        public List<Train.Train> GetScheduledTrains()
        {
            EnsureSorted();
            return new List<Train.Train>(scheduledTrains);
        }

        /// <summary>
        /// Returns the live list. Editor-mode sorting, SetTrains and Load all replace it with a new
        /// list, so a reference held by a caller can go stale.
        /// </summary>
        public List<Train.Train> GetScheduledTrainsNoCopy()
        {
            EnsureSorted();
            return scheduledTrains;
        }

        public int GetScheduledTrainsCount()
        {
            // Neither this method nor the next sorts, so the order they reflect may be out of
            // date.
            return scheduledTrains.Count;
        }

        public IEnumerable<Train.Train> GetScheduledTrainsEnumerable()
        {
            return scheduledTrains.AsEnumerable();
        }

        public void RemoveCancelledTrain(Train.Train train)
        {
            scheduledTrains.Remove(train);
            Deps.TrainRepository.Remove(train);
        }

        /// <summary>
        /// Trains with fewer than two scheduled visits are collected first, so the list is not
        /// changed while ForEach walks it, and are then removed from both the list and the
        /// repository.
        /// </summary>
        public void RemovePlatformlessTrains()
        {
            var trainsToRemove = new List<Train.Train>();

            scheduledTrains.ForEach(train =>
            {
                if (train.ScheduledVisits.Count < 2)
                {
                    trainsToRemove.Add(train);
                }
            });

            trainsToRemove.ForEach(train =>
            {
                RemoveCancelledTrain(train);
            });
        }

        public void RemoveSpawnedTrain(Train.Train train)
        {
            // Only the list is affected; the repository keeps the train after it spawns.
            scheduledTrains.Remove(train);
        }

        public void ConvertTrainsToWavesSchedule()
        {
            scheduledTrains.ForEach(train =>
            {
                // Each Platform assignment also rebuilds that visit's destination text.
                train.ScheduledVisits.ForEach(visit => { visit.Platform = null; });
            });
        }

        /// <summary>
        /// Returns total duration of the timetable, which is defined as the time elapsed between the earliest start
        /// of a contract schedule and the latest end of a contract schedule.
        /// </summary>
        public TimeSpan Duration()
        {
            // Lifted comparisons with null are false, so contracts with empty schedules leave min
            // and max unchanged once they hold values. For example, first visits 08:00 and 07:30
            // with last visits 12:00 and 11:00 give 12:00 - 07:30 = 4:30.
            TimeSpan? min = null, max = null;
            foreach (var contract in Deps.ContractController.Contracts)
            {
                if (min == null || min > contract.Schedule.FirstOrDefault()?.From)
                {
                    min = contract.Schedule.FirstOrDefault()?.From;
                }

                if (max == null || max < contract.Schedule.LastOrDefault()?.To)
                {
                    max = contract.Schedule.LastOrDefault()?.To;
                }
            }
            // Reached when there are no contracts or none has any visits.
            if (min == null)
            {
                return TimeSpan.Zero;
            }
            if (max == null)
            {
                return TimeSpan.Zero;
            }

            return max.Value - min.Value;
        }

        private void StationRemoved(object[] args)
        {
            // The first event argument must be a Station; a null one is ignored.
            var station = (Station)args[0];
            if (station == null)
            {
                return;
            }

            foreach (var contract in Deps.ContractController.Contracts)
            {
                contract.CorrectAllOriginMandatoryDestinationAfterModification(station);
                contract.CorrectLegsAfterModification();
            }
        }

        public void OnPlatformBulldozed(Platform platform)
        {
            if (platform == null)
            {
                // A bug, can't easily find out why so put in a quick fix
                return;
            }
            foreach (var contract in Deps.ContractController.Contracts)
            {
                // If the station has no tracks left, the whole contract is corrected. Otherwise,
                // leg visits lose their platform when it is no longer assigned as a platform, is
                // the bulldozed one, or belongs to an inactive station.
                if (platform.Station.Tracks.Count == 0)
                {
                    contract.CorrectAllOriginMandatoryDestinationAfterModification(platform.Station);
                    contract.CorrectLegsAfterModification();
                }
                else
                {
                    foreach (var contractLeg in contract.Legs)
                    {
                        contractLeg.Schedule
                            .Where(visit => visit.Platform != null && (!visit.Platform.IsAssignedAsPlatform || visit.Platform.Platform.Equals(platform) || !visit.Station.Active))
                            .ForEach(visit => { visit.Platform = null; });
                    }
                }
            }
        }

        private void OnPlatformRelocated(Platform platform, Track oldTrack, Track newTrack)
        {
            if (platform == null)
            {
                // A bug, can't easily find out why so put in a quick fix
                return;
            }
            // Leg visits pointing at oldTrack are moved to newTrack.
            foreach (var contractLeg in Deps.ContractController.Contracts.SelectMany(contract => contract.Legs))
            {
                contractLeg.Schedule
                    .Where(visit => visit.Platform == oldTrack)
                    .ForEach(visit => { visit.Platform = newTrack; });
            }
        }

        private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? a)
        {
            // A schedule change can alter PrepareTime, so the next ordered read re-sorts.
            sorted = false;
        }

        [Serializable]
        public class SavedTimetable
        {
            private readonly int dispatchedIdx;
            private readonly List<Train.Train.SavedTrainReference> scheduledTrains;
            private readonly TimeSpan? lastDispatched;

            private SavedTimetable()
            {
            }

            public SavedTimetable(Timetable timetable)
            {
                // Trains are saved in the current list order, which may not be sorted yet.
                scheduledTrains =
                    timetable.scheduledTrains.Select(train => new Train.Train.SavedTrainReference(train)).ToList();
                lastDispatched = timetable.LastDispatched;
            }

            public void Load(Timetable timetable)
            {
                // References that load as null are dropped, and the list is sorted at once so
                // reads after loading see the earliest train last.
                timetable.scheduledTrains = scheduledTrains
                    .Select(reference => reference.Load())
                    .Where(ObjectUtils.NotNull)
                    .ToList();
                timetable.EnsureSorted();
                timetable.LastDispatched = lastDispatched;
            }
        }
    }
}
