/*
 * Runs the train simulation and its shunting operations. Update first runs actions posted through
 * ProcessOnMainThread. Then, while the level is loaded, not paused at start, not in editor mode
 * and time is running, it queues one board refresh per train for four coroutines that awaited
 * WaitForBackgroundThread. FixedUpdate, under the same gate, runs Tick: each train gets arrival
 * logging, departure and disposal, then come spawning, movement, merging of trains on shunting
 * tracks and not-moving notices. The locomotiveNumber counter names free locomotives and is saved,
 * with the waiting trains, by SavedTrainController.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DG.Tweening;
using Game.Achievements;
using Game.Board;
using Game.Context;
using Game.GameIcons;
using Game.GameIcons.TrainReward;
using Game.Hud;
using Game.Hud.Modals;
using Game.Level;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game
{
  public class TrainController : Controller.AbstractController
  {
    /// <summary>
    /// Lower bound on a fixed-time stop in LogVisit. If a train arrives at 10:00:00 and its
    /// scheduled departure is 10:00:10, the departure is raised to 10:00:30.
    /// </summary>
    public static readonly TimeSpan ShortestPossibleStop = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan DefaultStopDuration = TimeSpan.FromMinutes(1);

    /// <summary>
    /// RefreshTrains adds work items on the main thread, and the four consumers started in Awake
    /// remove them. Each item goes to exactly one consumer. Consumers run concurrently, so
    /// refreshes of different trains can overlap or finish in any order. Nothing in this class
    /// calls CompleteAdding, so idle consumers block waiting for the next item.
    /// </summary>
    private readonly BlockingCollection<Action> backgroundThreadComputations = new();

    /// <summary>
    /// This can be filled from any thread. It is drained at the top of Update, before the gating
    /// checks, so queued actions still run while time is stopped or in editor mode.
    /// </summary>
    private readonly ConcurrentQueue<Action> mainThreadActions = new();
    /// <summary>
    /// Number in the next free locomotive's name (Lo0, Lo1, …). CreateLocomotiveTrain increments
    /// it, Clear resets it and SavedTrainController stores and restores it.
    /// </summary>
    private int locomotiveNumber;

    protected override void Awake()
    {
      base.Awake();
      // AsIEnumerator wraps each task so it can be started as a coroutine. With four copies, up to
      // four train refreshes can execute at once.
      StartCoroutine(ProcessBackgroundThreadActions().AsIEnumerator());
      StartCoroutine(ProcessBackgroundThreadActions().AsIEnumerator());
      StartCoroutine(ProcessBackgroundThreadActions().AsIEnumerator());
      StartCoroutine(ProcessBackgroundThreadActions().AsIEnumerator());
    }

    private async Task ProcessBackgroundThreadActions()
    {
      // After this await the method continues off the main thread, so the blocking enumeration
      // below never stalls a frame.
      await new WaitForBackgroundThread();
      // GetConsumingEnumerable blocks while the collection is empty and only ends once adding is
      // completed, which is why reaching the next line is logged as an error.
      foreach (Action action in backgroundThreadComputations.GetConsumingEnumerable()) action();
      Debug.LogError("Unexpected end of backgroundThreadMoves");
    }

    /// <summary>
    /// Background work uses this to hand back results that must touch main-thread state. The action
    /// runs at the start of the next Update.
    /// </summary>
    public void ProcessOnMainThread(Action action)
    {
      mainThreadActions.Enqueue(action);
    }

    private void Update()
    {
      // Processes pending actions queued by background threads, these actions need
      //  to be executed on main thread.
      ProcessMainThreadActions();
      // This gate matches the one in FixedUpdate, so board refreshes are queued only while the
      // simulation is actually advancing.
      if (!Deps.GameController.Loaded)
        return;
      if (Deps.GameController.PauseLevelStart)
        return;
      if (Deps.CurrentMode == GameMode.Editor)
        return;
      if (!Deps.GameControllers.TimeController.IsTimeRunning())
        return;
      RefreshTrains();
    }

    private void ProcessMainThreadActions()
    {
      while (mainThreadActions.TryDequeue(out Action mainThreadAction)) mainThreadAction();
    }

    /// <summary>
    /// Runs once per rendered frame. It only enqueues work and does not wait for it, so the
    /// refreshes finish at some later point on the worker threads.
    /// </summary>
    private void RefreshTrains()
    {
      foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
      {
        // The board database is not thread safe, but most of the time the train's head
        //  is being moved and the ObservedTrainsUpdatedEvent is being triggered
        //  on the main thread.
        // The exception is trains that got an umm junction.
        if (train.BoardTrain == null)
          continue;
        // Each train gets its own work item. Trains without a BoardTrain were skipped above, and
        // the lambda uses the BoardTrain captured at the time it is queued.
        BoardTrain boardTrain = train.BoardTrain;
        backgroundThreadComputations.Add(() => { boardTrain.RefreshOnBackgroundThread(); });
      }
    }

    /// <summary>
    /// Running the simulation here ties train steps to the fixed timestep rather than the frame
    /// rate.
    /// </summary>
    protected override void FixedUpdate()
    {
      base.FixedUpdate();
      if (!Deps.GameController.Loaded)
        return;
      if (Deps.GameController.PauseLevelStart)
        return;
      if (Deps.CurrentMode == GameMode.Editor)
        return;
      if (!Deps.GameControllers.TimeController.IsTimeRunning())
        return;
      Tick();
    }

    private void Tick()
    {
      // We need to use for instead of foreach (which this project favors), as
      // the collection is being modified during iteration.
      for (int i = 0; i < Deps.GameControllers.TrainSpawnController.TrainsOnBoard.Count; i++)
      {
        // TrainsOnBoard.Count is re-read on every pass. A train added during the loop is therefore
        // still reached in the same Tick, and the list may shrink while it is being walked.
        Train.Train train = Deps.GameControllers.TrainSpawnController.TrainsOnBoard[i];

        LogVisit(train);
        // Depart runs after LogVisit in the same pass, so a visit logged this tick can already be
        // departed from if CanDepart allows it.
        Depart(train);
        Dispose(train);
      }

      // Spawning runs after the per-train loop. Trains spawned here are moved by MoveTrains in
      // this same Tick, but they are only logged, departed or disposed on the next Tick.
      Deps.GameControllers.TrainSpawnController.SpawnWaiting();
      Deps.GameControllers.TrainSpawnController.AutoDispatchFromCoachYard();
      Deps.GameControllers.TrainSpawnController.SpawnFromTimetable();
      MoveTrains();
      MergeTrains();
      NotifyTrainsNotMoving();
    }

    public void Clear()
    {
      // After a Clear, the next locomotive created is named Lo0 again.
      locomotiveNumber = 0;
      Deps.GameControllers.TrainSpawnController.Clear();
    }

    private void MoveTrains()
    {
      // We're accessing Count here outside the loop and then getting the element at index,
      // because in case of collision, a new train is put out of depo, which modifies the TrainsOnBoard collection.
      // We don't want it to enter Train.Move() because we want the point events to be
      // triggered in order in which the trains were placed in the depot.
      for (int i = 0; i < Deps.GameControllers.TrainSpawnController.TrainsOnBoard.Count; i++)
        Deps.GameControllers.TrainSpawnController.TrainsOnBoard[i].Move();

      // This second pass starts only after every train has moved. TrainPassedPoint therefore
      // fires, for each train with a non-null ExitedPoint, once all positions for the tick are
      // settled.
      foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
      {
        if (train.ExitedPoint != null) Deps.EventManager.TriggerEvent(Deps.EventManager.TrainPassedPoint, train, train.ExitedPoint);
      }
    }

    /// <summary>
    /// Logs an arrival only when the head is on a track assigned as a platform. A train
    /// transferring for its next leg is only flagged when that leg's first scheduled station is
    /// this one. Otherwise the visit is logged when the next scheduled station matches and the
    /// visit has not already been counted.
    /// </summary>
    private void LogVisit(Train.Train train)
    {
      if (train.Head == null || train.Tail == null) return;

      if (!(train.Head is Track { IsAssignedAsPlatform: true })) return;

      if (train.TransferringForNextLeg)
      {
        // This compares the first stop of the next contract leg with the station of the platform
        // under the head.
        if (train.ContractLeg.Next.Schedule.First().Station == ((Track)train.Head).Platform.Station)
          train.TransferredForNextLeg = true;

        return;
      }

      if (train.FinishedSchedule) return;

      {
        StationVisit nextVisit = train.NextStationVisit();
        if (nextVisit == null || nextVisit.Station != ((Track)train.Head).Platform.Station) return;

        if (train.SameStationSameVisit(nextVisit.Station)) return;

        LogVisit(train, (IPlatformConnection)train.Head);
      }
    }

    /// <summary>
    /// Records one arrival at the platform's station and raises the related events. Shunting moves
    /// are never logged, and the station must be the train's next scheduled stop. Non-stop visits
    /// only get an arrival time. Relative-time visits get arrival plus StopDuration. Fixed-time
    /// visits keep their scheduled departure, floored at arrival plus ShortestPossibleStop.
    /// </summary>
    public void LogVisit(Train.Train train, IPlatformConnection platform)
    {
      if (train.OperationMode == OperationMode.Shunting) return;

      Station station = platform.Platform.Station;

      // The visit counts as the destination only when the next scheduled visit is at this station.
      // Any other station leaves destination null and ends the method.
      StationVisit destination = train.NextStationVisit()?.Station == station ? train.NextStationVisit() : null;
      if (destination == null)
      {
        Debug.Log($"Destination not found in train schedule");
        return;
      }

      // A stopping visit is logged only once the speed is exactly zero. A non-stop visit is logged
      // even while the train passes at speed.
      if (train.CurrentSpeed != 0 && !destination.NonStop) return;

      TimeSpan timeOfArrival = Deps.GameControllers.TimeController.CurrentTime;

      StationVisit newVisit;
      if (destination.NonStop)
        newVisit = new StationVisit(timeOfArrival, station, platform);
      else if (destination.RelativeTimes)
      {
        // Example: an arrival at 08:12 with a StopDuration of 2 minutes gives a departure at
        // 08:14.
        TimeSpan timeOfDeparture = timeOfArrival.Add(destination.StopDuration);
        newVisit = new StationVisit(timeOfArrival, timeOfDeparture, station, platform, destination.Terminus);
      }
      else
      {
        // For a fixed-time visit, the departure comes from the schedule rather than from the
        // actual arrival, so a late train loses part of its stop.
        TimeSpan timeOfDeparture = destination.To;

        // Add a pause even if this isn't technically predecessor/successor relation. This is so we don't
        // end up with 0 stop times that may break a lot of other logic.
        TimeSpan earliestTimeOfDeparture = timeOfArrival.Add(ShortestPossibleStop);
        if (timeOfDeparture.CompareTo(earliestTimeOfDeparture) < 0) timeOfDeparture = earliestTimeOfDeparture;

        newVisit = new StationVisit(timeOfArrival, timeOfDeparture, station, platform, destination.Terminus);
      }

      train.AddVisit(newVisit);
      // Platform.TrainArrived is called only when the head is still on an assigned platform.
      if (train.Head is IPlatformConnection { IsAssignedAsPlatform: true } initialTransit) initialTransit.Platform.TrainArrived(train);

      if (!newVisit.NonStop)
      {
        // The copy taken before the change lets listeners compare the old and new sets. The event
        // fires only when Station was not already present.
        ISet<StopReason> stopReasonsBefore = train.StopReasons.ToHashSet();
        bool added = train.StopReasons.Add(StopReason.Station);
        if (added) Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(train, stopReasonsBefore, false);
      }

      // Only trigger the icon placing for the terminus stop.
      if (train.CurrentStopIndex == train.ScheduledVisits.Count - 1) CreateTrainRewardIcon(train);

      Deps.EventManager.TriggerTrainArrivedToStation(train, destination);
    }

    /// <summary>
    /// Finds trains that still have an unfinished schedule but have reached their last scheduled
    /// stop, and that no placed TrainRewardIconPlaceable refers to. It then creates an icon for
    /// each one, so a train never receives a second icon here.
    /// </summary>
    public void CreateMissingTrainRewardIcons()
    {
      List<Train.Train> trainsWaitingRewardIcon = Deps.GameControllers.TrainSpawnController.TrainsOnBoard.FindAll(train =>
        !train.FinishedSchedule && train.CurrentStopIndex >= train.ScheduledVisits.Count - 1);

      IEnumerable<TrainRewardIconPlaceable> trainRewardIconPlaceables = Deps.PlaceableController.GetPlaceablesOfType<TrainRewardIconPlaceable>();

      foreach (Train.Train train in trainsWaitingRewardIcon.Where(train => trainRewardIconPlaceables.All(placeable => placeable.Train != train)))
      {
        CreateTrainRewardIcon(train);
      }
    }

    private void CreateTrainRewardIcon(Train.Train train)
    {
      // When CurrentLevel is null, the comparison is false and the icon is still created.
      if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour) return;
      if (train.IsPrototype) return;

      var placeable = new TrainRewardIconPlaceable(null, train);
      Ctx.Deps.PlaceableController.PlaceCoroutine(placeable, null);
    }

    /// <summary>
    /// Does nothing until CanDepart holds. A finished trial train stops time, shows the result
    /// modal and returns without departing. Any other finished train raises TrainScheduleFinished
    /// and updates the dispatch stats. An unlisted train type throws. The last visit is then marked
    /// departed, the Station stop reason is cleared and the platform is told the train left.
    /// </summary>
    private void Depart(Train.Train train)
    {
      if (!train.CanDepart)
        return;

      if (train.FinishedSchedule)
      {
        if (Deps.LevelController.StartSettings.TrialTrain != null)
        {
          Deps.GameControllers.TimeController.Stopped = true;
          ShowEditorTrialTimes();
          return;
        }

        Deps.EventManager.TriggerEvent(Deps.EventManager.TrainScheduleFinished, train);

        // Trains on Waves levels never count toward the on-time dispatch stat.
        if (train.AllVisitsOnTime && Deps.LevelController.CurrentLevel.LevelDefinition.LevelCategory != LevelCategory.Waves)
          Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchTrainsOnTime, IntStatVal.Of(1));

        // This matches only when ContractLeg and its Contract are both non-null and MaxCount is 1.
        if (train.ContractLeg is { Contract: { MaxCount: 1 } })
          Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchOneOffTrains, IntStatVal.Of(1));

        switch (train.TrainType)
        {
          case Contract.TrainType.URBAN:
          {
            Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchUrbanTrains, IntStatVal.Of(1));
            break;
          }
          case Contract.TrainType.IC:
          {
            Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchIntercityTrains, IntStatVal.Of(1));
            break;
          }
          case Contract.TrainType.COMMUTER:
          {
            Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchCommuterTrains, IntStatVal.Of(1));
            break;
          }
          case Contract.TrainType.REG:
          {
            Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchRegionalTrains, IntStatVal.Of(1));
            break;
          }
          case Contract.TrainType.FREIGHT:
          {
            Deps.AchievementController.IncreaseStat(AchievementController.StatIdentifier.StatDispatchFreightTrains, IntStatVal.Of(1));
            break;
          }
          default:
          {
            throw new ArgumentOutOfRangeException();
          }
        }
      }

      // Marking the visit departed here, before the events below fire, means any listener already
      // sees it as departed.
      train.LastVisited.Departed = true;

      {
        ISet<StopReason> stopReasonsBefore = train.StopReasons.ToHashSet();
        bool removed = train.StopReasons.Remove(StopReason.Station);
        if (removed) Ctx.Deps.EventManager.TriggerTrainStopReasonsChanged(train, stopReasonsBefore, false);
      }

      if (train.Head is IPlatformConnection initialTransit && initialTransit.IsAssignedAsPlatform)
        initialTransit.Platform.TrainDeparted(train);

      // The train may still be held at a signal once the station reason is gone. If it is stopped
      // with Semaphore among its reasons, the stopped-at-signal event is raised again.
      if (train.StopReasons.Contains(StopReason.Semaphore) && train.CurrentSpeed == 0)
        Ctx.Deps.EventManager.TriggerTrainStoppedAtSignal(train, train.StoppingAt, false);

      // The scheduled visit is chosen by the number of logged visits. After 3 actual visits,
      // ScheduledVisits[2] is reported.
      StationVisit lastVisit = train.ScheduledVisits.Count > 0 ? train.ScheduledVisits[train.ActualVisits.Count - 1] : null;
      Deps.EventManager.TriggerTrainDepartedFromStation(train, lastVisit);
    }

    /// <summary>
    /// Rebuilds the trial train's schedule from the visits it actually made, then shows the result
    /// modal. CreateCustom may yield null, in which case nothing is shown.
    /// </summary>
    private void ShowEditorTrialTimes()
    {
      var trial = Deps.LevelController.StartSettings.TrialTrain.LoadAsReference();
      trial.CreateScheduleFromRun(trial.ActualVisits);
      ModalDialogUiController.CreateCustom<TrialTrainResultModal>()?.Show();
    }

    private void Dispose(Train.Train train)
    {
      // The head node decides whether the train leaves the board. A train with no head is kept.
      bool isGood = train.Head?.ShallDisposeTrain(train) ?? false;
      if (isGood)
      {
        Deps.GameControllers.TrainSpawnController.DisposeTrain(train);
      }
    }

    [DebugMethod]
    public void SpawnDebugTrain(Connection trackToPut)
    {
      // UnityEngine.Random.Range with int arguments excludes the maximum, so names run from
      // Com1000 to Com1999.
      int random = UnityEngine.Random.Range(1000, 2000);
      // Stations are ordered by LevelChar. The train stops at the first one and terminates at the
      // last. First and Last throw if there are no stations.
      IEnumerable<Station> stations = Deps.StationRepository.GetStations().OrderBy(station => station.LevelChar).ToList();
      Train.Train passengerTrain = new TrainBuilder("Com" + random, Deps.GameControllers.TimeController.CurrentTime)
        .HavingMaxSpeed(200)
        .HavingLocomotive()
        .HavingPassengerCars(3)
        .HavingLocomotive()
        .WithStop(stations.First(), -1)
        .WithTransit(TimeSpan.FromMinutes(10))
        .WithTerminus(stations.Last(), -1)
        .Build();
      Deps.GameControllers.TrainSpawnController.SpawnTrain(passengerTrain, trackToPut);
      Deps.TrainRepository.AddTrain(passengerTrain);
    }

    /// <summary>
    /// The locomotive must be the first or last vehicle, otherwise this throws. Detaching the front
    /// locomotive creates a new train moving toward HeadsTowards. Detaching the rear one creates a
    /// new train pointing at BacksFrom, and this is only done when the whole train sits on one
    /// track. Otherwise the original is returned unchanged. The head track is set to Shunting so
    /// that MergeTrains can later rejoin the trains.
    /// </summary>
    public virtual Train.Train DetachLocomotive(Train.Train originalTrain, Locomotive locomotive)
    {
      Point point;
      if (originalTrain.Vehicles.First() == locomotive)
      {
        point = originalTrain.HeadsTowards;
      }
      else if (originalTrain.Vehicles.Last() == locomotive)
      {
        point = originalTrain.BacksFrom;
      }
      else
      {
        throw new ArgumentException($"Locomotive neither first nor last in train {originalTrain}");
      }

      float newTrainPosition;
      float oldTrainPosition;
      if (point != originalTrain.HeadsTowards)
      {
        if (originalTrain.Head != originalTrain.Tail)
        {
          Debug.LogWarning($"Detaching form end of train {originalTrain} that spans over multiple tracks is not supported");
          return originalTrain;
        }

        // Example for the rear case: head track length 100, HeadPosition 80, train length 30. That
        // gives 50, and the new train's head is at 100 − 50 = 50, measured from the track's other
        // end. The original head stays at 80.
        float positionFromHeadToPoint = originalTrain.HeadPosition - originalTrain.Length;
        newTrainPosition = originalTrain.Head.Length - positionFromHeadToPoint;
        oldTrainPosition = originalTrain.HeadPosition;
      }
      else
      {
        // For the front case, the locomotive keeps the current head position and the remaining
        // train's head moves back one PieceLength.
        newTrainPosition = originalTrain.HeadPosition;
        oldTrainPosition = originalTrain.HeadPosition - TrainMetrics.PieceLength;
      }

      originalTrain.Head.AllocationState = Node.State.Shunting;

      Train.Train newTrain = CreateLocomotiveTrain();
      newTrain.StopReasons = new HashSet<StopReason>();
      newTrain.HeadsTowards = point;
      newTrain.ActualVisits = new List<StationVisit>();
      newTrain.Vehicles = new List<Vehicle> { locomotive };
      newTrain.HeadPosition = newTrainPosition;
      newTrain.CurrentSpeed = originalTrain.CurrentSpeed;
      newTrain.AdHoc = true;
      newTrain.ShuntingQueue = originalTrain.ShuntingQueue;
      newTrain.DetachmentOf = originalTrain;
      // check if the locomotive is the head of unto to then stop the original train
      // otherwise the new train will stop because of high noise
      if (point == originalTrain.HeadsTowards) newTrain.StoppingAt = originalTrain.StoppingAt;

      // Occupied nodes are recomputed from the original head track for both trains, so both
      // position changes must be applied first.
      newTrain.RecalculateOccupiedNodes(originalTrain.Head, false);

      originalTrain.HeadPosition = oldTrainPosition;
      originalTrain.Vehicles.Remove(locomotive);
      originalTrain.ShuntingQueue = new ShuntingQueue();
      originalTrain.RecalculateOccupiedNodes(originalTrain.Head, false);
      originalTrain.BoardTrain.Refresh();

      // The new train enters the board through SpawnLoadedTrain, and TrainDetached then fires with
      // the original and the new train.
      Deps.GameControllers.TrainSpawnController.SpawnLoadedTrain(newTrain);

      Deps.EventManager.TriggerEvent(Deps.EventManager.TrainDetached, originalTrain, newTrain);

      return newTrain;
    }

    /// <summary>
    /// A service loco couples onto the stopped train it stands against: its vehicles join the
    /// train at the end it touches (in front, the train's head moves onto the loco's), the loco
    /// train is disposed and the train, no longer broken down, goes under tow.
    /// </summary>
    public virtual void RescueMerge(Train.Train pickup, Train.Train loco)
    {
      // On the train's head track the loco is in front when its head lies further along; off it,
      // when it stands on a track leading on from the point the train heads towards.
      bool inFront = loco.Head == pickup.Head
        ? (loco.HeadsTowards == pickup.HeadsTowards ? loco.HeadPosition : loco.Head.Length - loco.HeadPosition + loco.Length) > pickup.HeadPosition
        : loco.Head != pickup.Tail && loco.Head.EndPoints.Contains(pickup.HeadsTowards);

      // Example on a shared track facing the same way: a loco head at 60 against a train head at
      // 40 is in front. Facing the opposite way on a track of length 100, a loco with HeadPosition
      // 20 and Length 15 maps to 95, which is greater than 40, so it is in front.
      if (inFront)
      {
        // The loco is turned the train's way, so its head becomes the train's head.
        bool facesTrain = loco.Head == pickup.Head
          ? loco.HeadsTowards != pickup.HeadsTowards
          : loco.HeadsTowards == pickup.HeadsTowards;
        if (facesTrain)
          loco.ReverseDebug();
        // In front, the loco's vehicles go at the start of the list. Behind, they are appended at
        // the end.
        pickup.Vehicles.InsertRange(0, loco.Vehicles);
      }
      else
      {
        pickup.Vehicles.AddRange(loco.Vehicles);
      }

      // The head track is chosen before the loco is disposed, and occupied nodes are recomputed
      // from it.
      var head = inFront ? loco.Head : pickup.Head;
      if (inFront)
      {
        pickup.HeadPosition = loco.HeadPosition;
        pickup.HeadsTowards = loco.HeadsTowards;
      }
      Deps.GameControllers.TrainSpawnController.DisposeTrain(loco);
      pickup.RecalculateOccupiedNodes(head);
      pickup.BoardTrain?.Refresh();
      Deps.EventManager.TriggerEvent(Deps.EventManager.TrainAttached, pickup);

      // Unlike in Depart, the stop-reason event fires here even when BrokenDown was not in the
      // set.
      ISet<StopReason> stopReasonsBefore = pickup.StopReasons.ToHashSet();
      pickup.StopReasons.Remove(StopReason.BrokenDown);
      pickup.UnderTow = true;
      Deps.EventManager.TriggerTrainStopReasonsChanged(pickup, stopReasonsBefore, false);
    }

    /// <summary>
    /// Creates, registers and spawns a single-locomotive train on the given track and returns it.
    /// </summary>
    public Train.Train SpawnFreeLocomotive(Track shuntingTrack)
    {
      Train.Train newTrain = CreateLocomotiveTrain();
      Deps.GameControllers.TrainSpawnController.SpawnTrain(newTrain, shuntingTrack);
      newTrain.AdHoc = true;
      return newTrain;
    }

    private Train.Train CreateLocomotiveTrain()
    {
      // Each call uses the current counter value and then increments it, giving Lo0, Lo1 and so
      // on. The train has no schedule and one new Locomotive.
      var newTrain = new Train.Train(null, $"Lo{locomotiveNumber++}", 200f / 3.6f, new List<StationVisit>(), new List<Vehicle> { new Locomotive() }, false, null);
      newTrain.AdHoc = true;
      Deps.TrainRepository.AddTrain(newTrain);

      return newTrain;
    }

        /// <summary>
        /// Creates an ad hoc empty train of the given type and registers it. If a coach yard is
        /// given, it is stabled there and its occupied nodes are computed from the yard.
        /// </summary>
        public virtual Train.Train CreateECSTrain(Contract.TrainType trainType, CoachYard inCoachYard = null)
        {
            string prefix = Contract.TrainTypeConfig.Prefix(trainType);
            string reportingNumber = default;
            // The search runs from prefix999 down and takes the first reporting number no
            // registered train uses. If 999 is taken and 998 is free, the name is prefix998. If
            // every number is in use, the loop ends on prefix0 and that name is used anyway.
            for (int i = 999; i >= 0; i--)
            {
                reportingNumber = $"{prefix}{i}";
                if (Deps.TrainRepository.GetTrainByReportingNumber(reportingNumber) == null)
                    break;
            }
            Train.Train newTrain = new TrainBuilder(reportingNumber, Deps.GameControllers.TimeController.CurrentTime)
                .HavingVehicles(TrainBuilder.ConstructVehicles(trainType))
                .Build();
            newTrain.AdHoc = true;
            newTrain.TrainType = trainType;
            Deps.TrainRepository.AddTrain(newTrain);

            if (inCoachYard == null)
                return newTrain;

            // adding the new train to the coach yard
            inCoachYard.StabledTrains[trainType].Add(newTrain);
            newTrain.RecalculateOccupiedNodes(inCoachYard);
            return newTrain;
        }

    private void MergeTrains()
    {
      foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
      {
        // see the Refresh/EnterJunction method
        if (train.BoardTrain == null)
          continue;
        Track shuntingTrack = null;
        foreach (Node node in train.OccupiedNodes)
        {
          if (node is Track track && node.AllocationState == Node.State.Shunting)
          {
            shuntingTrack = track;
            break;
          }
        }

        // The pattern match skips trains that are not on a shunting track and tracks that report
        // nothing to merge.
        if (shuntingTrack?.Shunting.TrainsToMerge() is not { } toMerge) continue;

        var t1 = toMerge[0];
        var t2 = toMerge[1];

        // A train counts as a locomotive only when all its vehicles are locomotives. An empty
        // vehicle list also passes, since 0 equals 0.
        bool t1IsLocomotive = t1.Vehicles.OfType<Locomotive>().Count() == t1.Vehicles.Count;
        bool t2IsLocomotive = t2.Vehicles.OfType<Locomotive>().Count() == t2.Vehicles.Count;

        if ((t1.AdHoc == false) && !t1IsLocomotive && (t2.AdHoc == false) && !t2IsLocomotive)
          throw new NotImplementedException("if both trains being not ad hoc and have cars, merging does not work yet");

        // Example: t1 is an ad hoc locomotive and t2 is a scheduled train with cars. Then
        // fromTrain is t2 and intoTrain is t1, so the scheduled train survives.
        var fromTrain = t1.AdHoc || t1IsLocomotive ? t2 : t1;
        var intoTrain = fromTrain == t1 ? t2 : t1;
        intoTrain.AdHoc = true;

        // The moving train sets the direction and the other one is reversed to match, so both
        // share HeadsTowards before their vehicles are combined.
        var ownerOfTheRoute = fromTrain.CurrentSpeed > 0 ? fromTrain : intoTrain;
        var otherTrain = fromTrain == ownerOfTheRoute ? intoTrain : fromTrain;

        if (otherTrain.HeadsTowards != ownerOfTheRoute.HeadsTowards)
        {
          otherTrain.ReverseDebug();
        }

        // When the heads are on different tracks, nothing is merged this tick, although the AdHoc
        // flag and any reversal already applied remain. The pair is checked again on the next
        // Tick.
        if (fromTrain.Head == intoTrain.Head)
        {
          if (fromTrain.HeadPosition > intoTrain.HeadPosition)
          {
            fromTrain.Vehicles.AddRange(intoTrain.Vehicles);
          }
          else
          {
            // Example: fromTrain's head is at 40 and intoTrain's Length is 20. The vehicles are
            // inserted in front and the head moves to 60.
            fromTrain.Vehicles.InsertRange(0, intoTrain.Vehicles);
            fromTrain.HeadPosition += intoTrain.Length;
          }

          fromTrain.BoardTrain.Refresh();
          fromTrain.ShuntingQueue = intoTrain.ShuntingQueue;
          intoTrain.ShuntingQueue = new ShuntingQueue();
          Deps.EventManager.TriggerEvent(Deps.EventManager.TrainAttached, fromTrain);
          Deps.GameControllers.TrainSpawnController.DisposeTrain(intoTrain);

          // With only one train left on the track, the track returns from Shunting to Occupied.
          if (shuntingTrack.Trains.Count == 1)
          {
            shuntingTrack.AllocationState = Node.State.Occupied;
          }
        }
      }
    }

    /// <summary>
    /// Raises TrainNotMovingReassured once each time a standstill crosses a whole-minute boundary
    /// during the last step. This covers trains on the board and waiting trains alike. Example:
    /// with a 0.5 s step and 2:00.2 stopped, the value before the step was 1:59.7. The minute
    /// component changed from 1 to 2, so the event fires.
    /// </summary>
    private void NotifyTrainsNotMoving()
    {
      var deltaTime = TimeSpan.FromSeconds(Deps.GameControllers.TimeController.TimeDelta);

      void CheckAndNotify(Train.Train train)
      {
        if (!train.NotMovingSince.HasValue)
          return;
        var totalTimeNotMoving = Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince.Value;
        var secondsAfterRunningOneStep = totalTimeNotMoving - deltaTime;
        // By this point, train.NotMovingSince is already updated with latest time difference.
        // Therefore, if the previous value is the same minute as the current one,
        // it means the minute function return value has not changed.
        if (totalTimeNotMoving.Minutes == secondsAfterRunningOneStep.Minutes)
          return;
        Deps.EventManager.TriggerTrainNotMovingReassured(train);
      }

      foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.TrainsOnBoard)
        CheckAndNotify(train);
      foreach (Train.Train train in Deps.GameControllers.TrainSpawnController.WaitingTrains)
        CheckAndNotify(train);
    }

    /// <summary>
    /// Serializable snapshot of the waiting trains, stored as references, and the locomotive
    /// counter. Load resolves each reference and drops those that come back null. It hands the
    /// resulting list to WaitingToSpawn in a single Add call and restores the counter, so the next
    /// free locomotive continues the saved numbering.
    /// </summary>
    [Serializable]
    public class SavedTrainController
    {
      private readonly List<Train.Train.SavedTrainReference> waitingToSpawn;
      private readonly int locomotiveNumber;

      private SavedTrainController()
      {
      }

      public SavedTrainController(TrainController trainController)
      {
        waitingToSpawn = trainController.Deps.GameControllers.TrainSpawnController.WaitingTrains.Select(train => new Train.Train.SavedTrainReference(train)).ToList();
        locomotiveNumber = trainController.locomotiveNumber;
      }

      public void Load(TrainController trainController)
      {
        trainController.Deps.GameControllers.TrainSpawnController.WaitingToSpawn.Add(waitingToSpawn.Select(train => train.Load()).Where(Utils.ObjectUtils.NotNull).ToList());
        trainController.locomotiveNumber = locomotiveNumber;
      }
    }
  }
}
