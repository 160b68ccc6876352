/*
 * Moves trains from the timetable onto the board. Each train that comes due is spawned at once on
 * a free platform or from a coach yard; otherwise it goes on a waiting list, which registers it
 * with its first station and places a waiting icon. Spawning creates a BoardTrain view, puts the
 * train on a track, records it in the on-board list, drops it from the timetable and raises
 * TrainSpawned. Disposal takes a train off its nodes and either removes it from the on-board list
 * at LateUpdate or, when a next-leg train reuses it, puts that train in the same list slot.
 * Coach-yard auto dispatch keeps, per train type, the yards still worth inspecting and stops once
 * none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Achievements;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Controller;
using Game.GameIcons.WaitingTrain;
using Game.Railroad;
using Game.Shunting;
using Game.Train;
using Utils;
using UnityEngine;

namespace Game
{
    public class TrainSpawnController : AbstractController, ITrainSpawnController
    {
        private readonly List<Train.Train> trainsOnBoard = new();
        private readonly WaitingToSpawnList waitingToSpawn = new();
        /// <summary>
        /// Trains disposed without a replacement are collected here and taken out of trainsOnBoard
        /// only in LateUpdate, so until the end of the frame they are still in the list.
        /// </summary>
        private readonly List<Train.Train> toDispose = new();
        public BoardTrain TrainPrefab;

        /// <summary> trains already located on the board </summary>
        public List<Train.Train> TrainsOnBoard => trainsOnBoard;

        /// <summary> trains waiting to be spawned </summary>
        public List<Train.Train> WaitingTrains => waitingToSpawn.Trains;

        public WaitingToSpawnList WaitingToSpawn => waitingToSpawn;

        public CachedLocalizedString LsCoachYardOutletOccupied;

        public CachedLocalizedString LsCannotDispatch;

        /// <summary>
        /// For each train type, the coach yards still to inspect during one
        /// AutoDispatchFromCoachYard pass; CoachYard.FillInspectedCoachYards refills them at the
        /// start of every pass.
        /// </summary>
        private Dictionary<TrainType, HashSet<CoachYard>> inspectedCoachYardsByTrainType = new Dictionary<TrainType, HashSet<CoachYard>>();
        private Dictionary<Station, CoachYard> stationToCoachYard = new();

        protected override void Awake()
        {
            base.Awake();
            // Only these four types get a set; AutoDispatchFromCoachYard checks ContainsKey before
            // removing a yard, so other types are skipped there.
            inspectedCoachYardsByTrainType[TrainType.COMMUTER] = new (); 
            inspectedCoachYardsByTrainType[TrainType.URBAN] = new (); 
            inspectedCoachYardsByTrainType[TrainType.IC] = new (); 
            inspectedCoachYardsByTrainType[TrainType.REG] = new (); 
        }
        
        /// <summary>
        /// Empties the waiting list, resetting the station lists and flags, and the on-board list;
        /// toDispose and the BoardTrain objects are left as they are.
        /// </summary>
        public void Clear()
        {
            waitingToSpawn.Clear();
            trainsOnBoard.Clear();
        }

        private void LateUpdate()
        {
            foreach (var disposedTrain in toDispose)
            {
                trainsOnBoard.Remove(disposedTrain);
            }
            toDispose.Clear();
        }

        public void SpawnFromTimetable()
        {
            // Removes the next train due at the current time from the timetable; null means
            // nothing is due.
            var newTrain = Deps.Timetable.RetrieveAndRemoveNextTrainToPrepare(Deps.GameControllers.TimeController.CurrentTime);
            if (newTrain == null)
            {
                return;
            }

            newTrain.NotMovingSince = Deps.GameControllers.TimeController.CurrentTime;

            if (SpawnIfPossible(newTrain))
            {
                return;
            }

            //train didn't get spawned, but its data is loaded nevertheless. 
            Deps.EventManager.TriggerTrainWaiting(newTrain);
            // Add ignores trains with no FirstScheduled, so such a train has raised the waiting
            // event but is not listed.
            waitingToSpawn.Add(newTrain);
        }

        /// <summary>
        /// async void: callers carry on at once while the placement task runs and cannot await it.
        /// </summary>
        public async void PlaceWaitingTrainIcon(Train.Train train)
        {
            var waitingTrainIcon = new WaitingTrainIconPlaceable(null, train);
            await Deps.PlaceableController.PlaceTask(waitingTrainIcon);
        }

        public void AutoDispatchFromCoachYard()
        {
            CoachYard.FillInspectedCoachYards(Deps.NodeRepository.GetCoachYards(), inspectedCoachYardsByTrainType, stationToCoachYard);
            var scheduledTrains = Deps.Timetable.GetScheduledTrainsNoCopy();
            var boardTime = Deps.GameControllers.TimeController.CurrentTime;
            // At most one train is dispatched per call, because the loop returns straight after
            // SpawnTrainInCoachYard, which ends in Timetable.RemoveSpawnedTrain and may change the
            // list being walked.
            for (var i = scheduledTrains.Count - 1; i >= 0; i--)
            {
                // Stops the scan early once every train type's set of yards is empty.
                if (!CoachYard.AreCoachYardsToInspect(inspectedCoachYardsByTrainType))
                {
                    return;
                }

                var scheduled = scheduledTrains[i];
                var station = scheduled.FirstScheduled.Station;
                // REG trains name their own dispatch yard; other types use the coach yard mapped
                // to their first station, or null when that station has none.
                var coachYard = scheduled.TrainType == TrainType.REG
                    ? scheduled.CoachYardToDispatchFrom
                    : stationToCoachYard.ContainsKey(station)
                        ? stationToCoachYard[station]
                        : null;
                // An entry with one connection or fewer counts as not connected; SpawnIfPossible
                // and SpawnTrainInCoachYard make the same check.
                if (coachYard == null || coachYard.Entry.Connections.Count <= 1)
                {
                    continue;
                }

                // Three outcomes: null skips this train and keeps the yard; true dispatches now
                // and ends the pass; false removes the yard from that type's set, so later trains
                // of that type from the same yard are not dispatched in this pass.
                var shouldBeDispatched = coachYard.IsTrainToDispatch(scheduled, boardTime);
                if (!shouldBeDispatched.HasValue)
                {
                    continue;
                }
                if (shouldBeDispatched.Value)
                {
                    SpawnTrainInCoachYard(scheduled, coachYard);
                    return;
                }
                if (inspectedCoachYardsByTrainType.ContainsKey(scheduled.TrainType))
                {
                    inspectedCoachYardsByTrainType[scheduled.TrainType].Remove(coachYard);
                }
            }
        }

        private bool SpawnIfPossible(Train.Train newTrain)
        {
            Connection emptyTrack;

            // Reuse-type legs dispatch only from their coach yard, never onto a platform; a null
            // ContractLeg counts as not reuse.
            if (newTrain.ContractLeg?.IsReuseType == true)
            {
                var coachYard = newTrain.CoachYardToDispatchFrom;
                if (coachYard == null || coachYard.Entry.Connections.Count <= 1)
                {
                    return false;
                }
                var shouldBeDispatched = coachYard.IsTrainToDispatch(newTrain, Ctx.Deps.GameControllers.TimeController.CurrentTime);
                // Both null and false leave the train unspawned.
                if (shouldBeDispatched != true)
                {
                    return false;
                }
                SpawnTrainInCoachYard(newTrain, coachYard);
                return true;
            }

            var fromStation = newTrain.FirstScheduled.Station;
            // The train spawns on its first platform only when the station auto-accepts and that
            // connection can take a train.
            emptyTrack = newTrain.FirstScheduled.Platform?.PlatformConnection;
            if (!fromStation.AutoAccept || emptyTrack == null || !emptyTrack.CanAcceptTrain())
            {
                return false;
            }
            SpawnTrain(newTrain, emptyTrack);
            return true;
        }
        
        public void SpawnManuallyAcceptedTrainInStation(Train.Train train, int trackNr)
        {
            // trackNr indexes the station's Tracks directly; if that track is not Free the method
            // returns and the train stays waiting.
            var entryTrack = train.FirstScheduled.Station.Tracks[trackNr];
            if (entryTrack.AllocationState != Node.State.Free)
            {
                return;
            }

            waitingToSpawn.Remove(train);
            Deps.EventManager.TriggerManuallyAcceptedTrainInStation(train);
            SpawnTrain(train, entryTrack);
        }

        /// <summary>
        /// pushing == null means use the leg's stored DispatchReversed (false when there is no
        /// leg); a given value is also stored on the leg.
        /// </summary>
        public void SpawnTrainInCoachYard(Train.Train train, CoachYard coachYard, bool? pushing = null)
        {
            if (coachYard.Entry.Connections.Count <= 1)
            {
                return;
            }

            if (pushing.HasValue && train.ContractLeg != null)
            {
                train.ContractLeg.DispatchReversed = pushing;
            }
            pushing ??= train.ContractLeg?.DispatchReversed ?? false;
            // The reversal happens before the outlet and stabling checks below, so it stays in
            // place even when the method then returns early.
            if (pushing.Value && !train.LocoPushing)
            {
                train.Vehicles.Reverse();
            }
            
            // An occupied outlet shows the message at the yard entry and aborts the dispatch.
            if (coachYard.Outlet.AllocationState != Node.State.Free)
            {
                ScrollText.ShowText(LsCoachYardOutletOccupied, coachYard.Entry.GridPoint);
                return;
            }
            
            //REG are always considered as if they departed from this node as their FirstScheduled is still in CoachYard
            bool canDispatch;
            // A REG train must be stabled here itself, or its previous-leg train must be, in which
            // case ReuseTrain hands the stabled train's view and position to it; other types need
            // any stabled train of their type.
            if (train.TrainType == TrainType.REG)
            {
                canDispatch = coachYard.StabledTrains[TrainType.REG].Contains(train);
                if (!canDispatch && coachYard.StabledTrains[TrainType.REG].Contains(train.PreviousLegTrain))
                {
                    ReuseTrain(train.PreviousLegTrain, train);
                    canDispatch = true;
                }
            }
            else
            {
                canDispatch = coachYard.StabledTrains[train.TrainType].Count > 0;
            }
            if (!canDispatch)
            {
                ScrollText.ShowText(LsCannotDispatch, coachYard.Entry.GridPoint);
                return;
            }
            
            // Only non-ad-hoc reuse-type dispatches count towards the coach-yard dispatch
            // statistic.
            if (train.IsReuseType && !train.AdHoc)
            {
                Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchTrainsFromCoachyard, IntStatVal.Of(1));
            }

            // Ad hoc trains are left out of the waiting list on purpose, so only non-ad-hoc trains
            // are removed here.
            if (!train.AdHoc)
            {
                waitingToSpawn.Remove(train);
            }

            // Cleared because DisposeTrain sets this flag.
            train.Disposed = false;
            SpawnTrain(train, coachYard);
        }

        /// <summary>
        /// Spawns at most one waiting train per call, the first in list order that succeeds; it is
        /// removed after the loop so the list is not changed while being enumerated.
        /// </summary>
        public void SpawnWaiting()
        {
            if (waitingToSpawn == null)
            {
                return;
            }

            Train.Train toRemove = null;
            foreach (var waitingTrain in waitingToSpawn)
            {
                if (SpawnIfPossible(waitingTrain))
                {
                    toRemove = waitingTrain;
                    break;
                }
            }
            if (toRemove != null)
            {
                waitingToSpawn.Remove(toRemove);
                return;
            }
        }

        public void DisposeTrain(Train.Train train, Train.Train reusedBy = null)
        {
            train.OccupiedNodes.ForEach(node => node.RemoveTrain(train));
            // Trains whose nodes are all coach yards keep their occupied-node list; any other
            // train's list is cleared.
            if (!train.OccupiedNodes.All(n => n is CoachYard))
            {
                train.ClearOccupiedNodes();
            }
            train.Disposed = true;
            if (reusedBy == null)
            {
                //the train is actually disposed
                toDispose.Add(train);
            }
            else
            {
                //the train has been reused, so its corresponding element in TrainsOnBoard is replaced
                var indexOfDisposedTrain = trainsOnBoard.IndexOf(train);
                // The replacement takes the same index, keeping list order; if the old train is
                // not listed, the new one is not added either.
                if (indexOfDisposedTrain >= 0)
                {
                    trainsOnBoard[indexOfDisposedTrain] = reusedBy;
                }
            }
            if (train.BoardTrain != null)
            {
                // ReuseTrain sets BoardTrain to null first, so the view it hands over is not
                // destroyed here.
                Destroy(train.BoardTrain.gameObject);
            }
            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainDisposed, train, reusedBy);
        }

        private static bool CanSpawnTrainOn(Connection track)
        {
            // True only for a non-null, active, free track.
            return track != null && track.Active && track.AllocationState == Node.State.Free;
        }

        public void SpawnTrain(Train.Train train, Connection trackToPut)
        {
            // The view is created first because CreateBoardTrain sets train.BoardTrain, which
            // Refresh below relies on.
            BoardTrain boardTrain = CreateBoardTrain(train);

            train.InitTrain(trackToPut);
            trainsOnBoard.Add(train);

            Deps.Timetable.RemoveSpawnedTrain(train);

            //to create vehicles visually:
            train.Move(0.001f);
            boardTrain.Refresh(trackOverlayPrecomputed: false);

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainSpawned, train, trackToPut);
        }

        public void ReuseTrain(Train.Train oldTrainInstance, Train.Train newTrainInstance)
        {
            // The new train starts at the old train's head and takes over its existing BoardTrain
            // instead of creating one.
            var trackToSpawn = oldTrainInstance.Head;
            var boardTrain = oldTrainInstance.BoardTrain;

            newTrainInstance.BoardTrain = boardTrain;
            newTrainInstance.InitAsNextLegTrain(trackToSpawn, oldTrainInstance, boardTrain);
            
            // Pending shunting steps are copied in order, along with the step in progress and its
            // target, and then the old queue is emptied.
            oldTrainInstance.ShuntingQueue.Queue.ForEach(newTrainInstance.ShuntingQueue.Queue.Enqueue);
            newTrainInstance.ShuntingQueue.SetCurrentlyExecuted(
                oldTrainInstance.ShuntingQueue.CurrentlyExecuted, 
                oldTrainInstance.ShuntingQueue.CurrentlyExecutedOn);
            oldTrainInstance.ShuntingQueue.Queue.Clear();

            var wasSelected = oldTrainInstance.IsSelected;
            oldTrainInstance.IsSelected = false;
            // Cleared before DisposeTrain so the shared view is not destroyed; DisposeTrain with
            // reusedBy puts the new train in the old one's trainsOnBoard slot.
            oldTrainInstance.BoardTrain = null;
            newTrainInstance.IsSelected = wasSelected;
            DisposeTrain(oldTrainInstance, newTrainInstance);

            Deps.Timetable.RemoveSpawnedTrain(newTrainInstance);
            WaitingToSpawn.Remove(newTrainInstance);

            Deps.EventManager.TriggerEvent(Deps.EventManager.TrainSpawned, newTrainInstance, trackToSpawn);
        }

        public void SpawnLoadedTrain(Train.Train train)
        {
            // For trains restored from saved state: no timetable removal and no TrainSpawned
            // event.
            CreateBoardTrain(train);
            train.InitPreexistingTrain();
            trainsOnBoard.Add(train);
        }

        public BoardTrain CreateBoardTrain(Train.Train train)
        {
            // Parented to the game board with worldPositionStays false, so the prefab's local
            // transform is kept.
            var boardTrain = Instantiate(TrainPrefab, Deps.GameBoard.Transform, false);
            boardTrain.name = $"Train:{train.ReportingNumber}";
            boardTrain.Train = train;
            train.BoardTrain = boardTrain;
            // The prefab needs a BoardTrainSounds in its hierarchy; GetComponentInChildren returns
            // null otherwise and this line throws.
            boardTrain.GetComponentInChildren<BoardTrainSounds>().Train = train;
            return boardTrain;
        }

        public IEnumerable<Train.Train> RemoveWaitingByContract(Contract.Contract contract, Predicate<Train.Train> predicate)
        {
            return waitingToSpawn.RemoveWaitingByContract(contract, predicate);
        }

        /// <summary>
        /// Keeps three things in step: Trains, each first station's WaitingTrains, and each train's
        /// IsWaitingToBeSpawned flag.
        /// </summary>
        public class WaitingToSpawnList
        {
            public readonly List<Train.Train> Trains = new();

            public void Remove(Train.Train train)
            {
                Trains.Remove(train);
                train.FirstScheduled?.Station?.WaitingTrains.Remove(train);
                train.IsWaitingToBeSpawned = false;
            }

            public IEnumerable<Train.Train> RemoveWaitingByContract(Contract.Contract contract, Predicate<Train.Train> predicate)
            {
                // A null predicate matches every train of the contract; a predicate returning
                // false excludes that train. ToList fixes the result before anything is removed.
                var trainsToRemove = Trains.Where(t => Equals(t.ContractLeg?.Contract, contract) && predicate?.Invoke(t) != false).ToList();
                Trains.RemoveAll(trainsToRemove.Contains);
                trainsToRemove.ForEach(train =>
                {
                    train.FirstScheduled.Station.WaitingTrains.Remove(train);
                    train.IsWaitingToBeSpawned = false;
                });
                return trainsToRemove;
            }
            
            public void Add(Train.Train train)
            {
                if (train.FirstScheduled == null)
                {
                    return;
                }
                
                Trains.Add(train);
                train.FirstScheduled.Station.WaitingTrains.Add(train);
                train.IsWaitingToBeSpawned = true;
                // Only the single-train Add places an icon.
                Ctx.Deps.GameControllers.TrainSpawnController.PlaceWaitingTrainIcon(train);
            }

            public void Add(IEnumerable<Train.Train> toAdd)
            {
                Trains.AddRange(toAdd.Where(train => train.FirstScheduled != null));
                // The bulk Add places no icons; CreateMissingWaitingTrainIcons can add them later.
                Trains.GroupBy(train => train.FirstScheduled.Station).ForEach(trainsByStation => trainsByStation.Key.WaitingTrains.AddRange(trainsByStation));
                Trains.ForEach(train => train.IsWaitingToBeSpawned = true);
            }

            public void Clear()
            {
                // Each distinct first station's list is emptied once, even if several waiting
                // trains share that station.
                Trains
                    .Select(train => train.FirstScheduled.Station)
                    .Distinct()
                    .ForEach(station => station.WaitingTrains.Clear());
                Trains.ForEach(train => train.IsWaitingToBeSpawned = false);
                Trains.Clear();
            }

            /// <summary>
            /// Lets foreach, as in SpawnWaiting, walk the list directly.
            /// </summary>
            public IEnumerator<Train.Train> GetEnumerator() => Trains.GetEnumerator();
        }

        public Train.Train SpawnFreeLocomotive(Track nextTo, RailroadDirection inDirection)
        {
            // West starts from EndPoints[1] and any other direction from EndPoints[0]; that end
            // must be a Semaphore, otherwise no locomotive is spawned.
            var startSemaphore = (inDirection == RailroadDirection.West ? nextTo.EndPoints[1] : nextTo.EndPoints[0]) as Semaphore;
            if (startSemaphore == null)
            {
                return null;
            }
            // Takes the first reachable track with shunting semaphores at both ends; several such
            // tracks are not treated as an error.
            var destination = Deps.Interlocking.GetPossibleDestinations(startSemaphore)
                .OfType<Track>()
                .FirstOrDefault(t =>
                {
                    var fromSemaphore = t.EndPoints[0] as Semaphore;
                    if (fromSemaphore?.Type != Semaphore.SemaphoreType.Shunting)
                    {
                        return false;
                    }

                    var toSemaphore = t.EndPoints[1] as Semaphore;
                    if (toSemaphore?.Type != Semaphore.SemaphoreType.Shunting)
                    {
                        return false;
                    }

                    return true;
                });
            if (destination == null)
            {
                Debug.Log($"Unable to find unique shunting track for {nextTo}");
                return null;
            }
            return Deps.GameControllers.TrainController.SpawnFreeLocomotive(destination);
        }

        /// <summary>
        /// Adds icons only for waiting trains that have none yet, such as those added by the bulk
        /// Add.
        /// </summary>
        public void CreateMissingWaitingTrainIcons()
        {
            var trainsWithIcons = Ctx.Deps.PlaceableController.GetPlaceablesOfType<WaitingTrainIconPlaceable>()
                .Select(placeable => placeable.Train)
                .ToHashSet();
            Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains
                .Where(waitingTrain => !trainsWithIcons.Contains(waitingTrain))
                .ForEach(PlaceWaitingTrainIcon);
        }
    }
}
