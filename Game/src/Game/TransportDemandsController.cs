/*
 * Sets up survey offices beside eligible stations on Economy-scored levels, generates and
 * randomizes their transport demands, and keeps counts of demand statuses that drive a one-time
 * diamond award. BuildSurveyOffices places the offices one by one, then splits randomization
 * across four background workers by stride. The workers are tracked through a shared counter and
 * per-worker finish flags, which Clear cancels and waits on. Work from other threads reaches the
 * main thread through a queue drained in SparseFixedUpdate, which also recomputes the counts after
 * FlagNumbersDirty. A second queue keeps at most one background processor running recalculations
 * at a time.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Board;
using Game.Building;
using Game.Building.SurveyOffice;
using Game.Controller;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Level;
using Game.Placeables;
using Game.Railroad;
using Game.TransportDemand;
using Utils;
using JetBrains.Annotations;
using UnityEngine;
using Environment = System.Environment;
using InfoPanelModel = Game.Hud.InGame.InfoPanel.InfoPanelModel;
using Object = UnityEngine.Object;

namespace Game
{
    /// <summary>
    /// Manages randomization of transport demands.
    /// </summary>
    public class TransportDemandsController : AbstractController, ITransportDemandsController
    {
        /// <summary>
        /// FIFO of recalculations run off the main thread by ProcessBackgroundThreadActions; the
        /// head item stays queued until it has run, so an empty queue means no processor is active.
        /// </summary>
        private readonly ConcurrentQueue<Action> backgroundThreadRecalculations = new ConcurrentQueue<Action>();
        /// <summary>
        /// Actions handed in from any thread and run in enqueue order on the main thread by
        /// ProcessMainThreadActions.
        /// </summary>
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

        /// <summary>
        /// The minimum number of demands that have to be satisifed for a diamond.
        /// </summary>
        public int DiamondThreshold => this.TotalNumberOfDemands - Mathf.RoundToInt(this.TotalNumberOfDemands * 0.2f);

        /// <summary>
        /// Total number of fulfillable transport demands.
        /// </summary>
        public int TotalNumberOfDemands { get; private set; }

        /// <summary>
        /// Number of transport demands that have already been fulfilled.
        /// </summary>
        public int NumberOfFulfilledDemands { get; private set; }

        /// <summary>
        /// Number of transport demands that have an itinerary planned to fulfill them, but weren't fulfilled yet.
        /// </summary>
        public int NumberOfFulfillingItineraryPlannedDemands { get; private set; }

        /// <summary>
        /// Number of transport demands that are unsatisfied. Unsatisfied transport demands are the ones that are present
        /// in the game, and also the trains exist and may be connected, but the train isn't running to the targeted
        /// destination and will probably never will.
        /// </summary>
        public int NumberOfUnsatisfiedDemands { get; private set; }

        /// <summary>
        /// Number of transport demands waiting to be discovered.
        /// </summary>
        public int NumberOfNonDisclosedDemands { get; private set; }

        /// <summary>
        /// Set by FlagNumbersDirty and cleared only when RefreshNumbers runs past its load check,
        /// so a refresh attempted before the game is loaded is retried on the next
        /// SparseFixedUpdate.
        /// </summary>
        private bool numbersDirty;

        /// <summary>
        /// Created on each BuildSurveyOffices run; Clear cancels it so the four workers stop after
        /// the placeable they are processing.
        /// </summary>
        private CancellationTokenSource transportDemandsCancellation;
        /// <summary>
        /// One flag per stride worker, set in each worker's finally block; Clear waits for all four
        /// to be true and then nulls the array.
        /// </summary>
        public bool[] transportDemandsFinished;

        /// <summary>
        /// Units of unfinished setup work. BuildSurveyOffices holds one unit while placing offices
        /// and adds four for the workers before releasing its own, so the count never touches zero
        /// between the phases; Interlocked is used because workers decrement from background
        /// threads.
        /// </summary>
        private int coroutinesActive;

        /// <summary>
        /// True from the start of BuildSurveyOffices until every randomization worker has finished.
        /// </summary>
        public bool Initializing => this.coroutinesActive != 0;

        protected override void SparseFixedUpdate()
        {
            base.SparseFixedUpdate();

            // Queued actions run first, before any count refresh in the same tick.
            this.ProcessMainThreadActions();

            if (this.numbersDirty)
            {
                this.RefreshNumbers();
            }
        }

        public IEnumerator BuildSurveyOffices()
        {
            // Incremented on entry; the early break for non-Economy levels releases it again.
            Interlocked.Increment(ref this.coroutinesActive);

            // Only Economy levels get survey offices; other scoring models leave the controller
            // with no demands.
            if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                Interlocked.Decrement(ref this.coroutinesActive);
                yield break;
            }

            var transportDemandPlaceables = new List<TransportDemandsPlaceable>();

            foreach (var station in Context.Ctx.Deps.StationRepository.GetStations())
            {
                if (!TransportDemand.TransportDemand.IsStationEligible(station))
                {
                    continue;
                }

                // Stations without a grid point are skipped with a warning; SurveyOfficePosition
                // would return null for them anyway.
                if (!station.GridPoint.HasValue)
                {
                    Debug.LogWarning($"A survey office could not be built for {station} station - no StationSign");
                    continue;
                }

                var position = this.SurveyOfficePosition(station);
                if (!position.HasValue)
                {
                    Debug.LogWarning($"A survey office could not be built for {station} station - no suitable position");
                    continue;
                }

                // Demands are generated synchronously here, before placement; their randomization
                // is deferred to the workers, which receive the collected list.
                Building.SurveyOffice.SurveyOffice office = new Building.SurveyOffice.SurveyOffice(position.Value, station);
                SurveyOfficePlaceable surveyOfficePlaceable = new SurveyOfficePlaceable(null, office);
                surveyOfficePlaceable.TransportDemandsPlaceable.GenerateTransportDemands();
                transportDemandPlaceables.Add(surveyOfficePlaceable.TransportDemandsPlaceable);

                // Waits for each placement to finish before the next station, so offices are
                // placed one at a time across frames.
                yield return Deps.PlaceableController.PlaceTask(surveyOfficePlaceable).AsIEnumerator();
            }

            // The counts are recomputed on a later SparseFixedUpdate, once the game reports
            // loaded.
            Deps.TransportDemandsController.FlagNumbersDirty();

            this.transportDemandsCancellation = new CancellationTokenSource();
            this.transportDemandsFinished = new bool[4];
            Debug.Log("Starting coroutines of RandomizeBasicTransportDemandsTask for " + Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid);
            // All four units are added before any worker starts, so a worker that finishes quickly
            // cannot bring the counter to zero while this coroutine still holds its own unit.
            Interlocked.Add(ref this.coroutinesActive, 4);
            // Each worker gets a stride from 0 to 3 and handles every fourth placeable from that
            // index.
            this.StartCoroutine(this.RandomizeBasicTransportDemandsTask(transportDemandPlaceables, 0,
                this.transportDemandsCancellation.Token).AsIEnumerator());
            this.StartCoroutine(this.RandomizeBasicTransportDemandsTask(transportDemandPlaceables, 1,
                this.transportDemandsCancellation.Token).AsIEnumerator());
            this.StartCoroutine(this.RandomizeBasicTransportDemandsTask(transportDemandPlaceables, 2,
                this.transportDemandsCancellation.Token).AsIEnumerator());
            this.StartCoroutine(this.RandomizeBasicTransportDemandsTask(transportDemandPlaceables, 3,
                this.transportDemandsCancellation.Token).AsIEnumerator());

            // Releases the unit taken on entry; Initializing now stays true only until all four
            // workers decrement.
            Interlocked.Decrement(ref this.coroutinesActive);
        }

        [CanBeNull]
        private Vector2? SurveyOfficePosition(Station station)
        {
            if (station.GridPoint == null)
            {
                return null;
            }
            // Only x is truncated to an integer; the search then runs along x from the station's
            // grid point.
            var start = new Vector2((int) station.GridPoint.Value.x, station.GridPoint.Value.y);
            // Walks up to ten cells left from the start, the start included, and takes the first
            // cell holding no StationSign. If all ten hold one, the cast to Vector2? makes the
            // result null, and every candidate built from it is null too. Example: start (5,3)
            // with signs at (5,3) and (4,3) gives (3,3).
            var platform = Enumerable.Range(0, 10)
                .Select(x => start + (float) x * Vector2.left)
                .SkipWhile(v => Context.Ctx.Deps.GameBoard.GetObject<StationSign>(v) != null)
                .OfType<Vector2?>()
                .FirstOrDefault();
            
            // First preference is the cell above that left cell when everything on it is a Wall;
            // an empty cell also passes, because All is true over no objects.
            if (IsOk(platform + Vector2.up))
            {
                return platform + Vector2.up;
            }
            
            // Same search to the right of the start.
            var otherOption = Enumerable.Range(0, 10).Select(x => start + (float)x * Vector2.right).SkipWhile(v => Context.Ctx.Deps.GameBoard.GetObject<StationSign>(v) != null).OfType<Vector2?>().FirstOrDefault();

            // A cell qualifies when it is not null and holds only walls or nothing.
            bool IsOk(Vector2? candidatePosition) =>
                candidatePosition != null && Context.Ctx.Deps.GameBoard.
                    GetObjects<IBoardObject>(candidatePosition.Value).
                    All(g => g.ModelObject is Building.Wall.Wall);
            // Weaker test, used once all wall-only candidates fail: any cell without an Office
            // qualifies.
            bool IsNotOffice(Vector2? candidatePosition) =>
                candidatePosition != null && Context.Ctx.Deps.GameBoard.
                    GetObjects<IBoardObject>(candidatePosition.Value).
                    All(i => !(i.ModelObject is Building.Office.Office));
            
            // Wall-only candidates are tried in the order above-left, right cell, below-left. The
            // no-Office candidates then follow that order and extend to two cells above and below
            // the left cell and one cell beyond the right one.
            if (IsOk(otherOption))
            {
                return otherOption;
            }
            if (IsOk(platform + Vector2.down))
            {
                return platform + Vector2.down;
            }

            if (IsNotOffice(platform + Vector2.up))
            {
                return platform + Vector2.up;
            }
            
            if (IsNotOffice(otherOption))
            {
                return otherOption;
            }

            if (IsNotOffice(platform + Vector2.down))
            {
                return platform + Vector2.down;
            }

            if (IsNotOffice(platform + 2 * Vector2.up))
            {
                return platform + 2 * Vector2.up;
            }

            if (IsNotOffice(otherOption + Vector2.right))
            {
                return otherOption + Vector2.right;
            }

            if (IsNotOffice(platform + 2 * Vector2.down))
            {
                return platform + 2 * Vector2.down;
            }

            // No candidate passed either test; the caller logs a warning and builds no office for
            // this station.
            return null;
        }

        /// <summary>
        /// Processes every fourth placeable starting at stride. With 10 placeables, stride 1
        /// handles indices 1, 5 and 9, and stride 3 handles 3 and 7. The four workers only read the
        /// shared list by index.
        /// </summary>
        private async Task RandomizeBasicTransportDemandsTask(List<TransportDemandsPlaceable> transportDemandPlaceables, int stride, CancellationToken cancellationToken)
        {
            try
            {
                // Moves the rest of the method onto a background thread, so randomization does not
                // block frames.
                await new WaitForBackgroundThread(cancellationToken);
                Debug.Log($"Starting RandomizeBasicTransportDemandsTask #{stride} for {Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid}");
                for (var i = stride; i < transportDemandPlaceables.Count; i += 4)
                {
                    transportDemandPlaceables[i].RandomizeBasicTransportDemands();
                    // Cancellation is checked only after each placeable is randomized, so the
                    // current item always completes.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Debug.Log($"Finished RandomizeBasicTransportDemandsTask #{stride} for {Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid}");
                // Also runs on cancellation or an exception, so Clear's wait and the Initializing
                // counter are released whatever happens.
                this.transportDemandsFinished[stride] = true;
                Interlocked.Decrement(ref this.coroutinesActive);
            }
        }

        public void FlagNumbersDirty()
        {
            this.numbersDirty = true;
        }

        public void NotifyFulfilled(TransportDemand.TransportDemand transportDemand, TransportDemandStatus previousStatus, bool rewardPaidNow)
        {
            // Deferred to the main-thread queue, so the event fires from SparseFixedUpdate rather
            // than on the calling thread.
            this.mainThreadActions.Enqueue(() => Context.Ctx.Deps.EventManager.TriggerTransportDemandFulfilled(transportDemand, previousStatus, rewardPaidNow));
        }

        public void RecalculateItineraries()
        {
            // Runs synchronously on the calling thread. ToList snapshots the survey office
            // placeables; their demands are then flattened, null slots skipped, and each demand
            // recalculated.
            Deps.PlaceableController
                .GetPlaceablesOfType<SurveyOfficePlaceable>()
                .ToList()
                .SelectMany(p => p.Office.TransportDemands)
                .Where(Utils.ObjectUtils.NotNull)
                .ForEach(demand => demand.RecalculateItinerary());
        }
        
        public void RefreshNumbers()
        {
            // Returns early with numbersDirty still set, so the next SparseFixedUpdate tries
            // again.
            if (!Deps.GameController.Loaded)
            {
                return;
            }

            var placeables = Deps.PlaceableController.GetPlaceablesOfType<SurveyOfficePlaceable>().ToList();
            // Each count walks all offices' demands again, skipping null slots.
            this.TotalNumberOfDemands = Enumerable.Where(placeables.SelectMany(p => p.Office.TransportDemands), Utils.ObjectUtils.NotNull).Count();
            this.NumberOfFulfilledDemands = Enumerable.Where(placeables.SelectMany(p => p.Office.TransportDemands), Utils.ObjectUtils.NotNull).Count(demand => demand.Status == TransportDemandStatus.Fulfilled);
            this.NumberOfFulfillingItineraryPlannedDemands = Enumerable.Where(placeables.SelectMany(p => p.Office.TransportDemands), Utils.ObjectUtils.NotNull).Count(demand => demand.Status == TransportDemandStatus.FulfillingItineraryPlanned);
            this.NumberOfUnsatisfiedDemands = Enumerable.Where(placeables.SelectMany(p => p.Office.TransportDemands), Utils.ObjectUtils.NotNull).Count(demand => demand.Status == TransportDemandStatus.Unsatisfied);
            this.NumberOfNonDisclosedDemands = Enumerable.Where(placeables.SelectMany(p => p.Office.TransportDemands), Utils.ObjectUtils.NotNull).Count(demand => demand.Status == TransportDemandStatus.NonDisclosed);

            this.numbersDirty = false;

            // Key suffix for this level's start settings; see GetDiamondKey.
            var discriminator = Deps.StorageController.LevelDiscriminator(Context.Ctx.Deps.LevelController.StartSettings);

            // DiamondThreshold is the total minus 20 percent rounded: 12 demands give 12 -
            // round(2.4) = 10, and 13 give 13 - round(2.6) = 10. The stored flag limits the panel,
            // event and unlock to once per level and discriminator.
            if (this.NumberOfFulfilledDemands >= this.DiamondThreshold &&
                !this.GetDiamondAchieved(Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, discriminator))
            {
                Context.Ctx.Deps.InfoPanelsController.ShowInfoPanel(new DiamondRewardInfoPanelModel(
                    global::Game.Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Right,
                    InfoPanelModel.PanelOwnership.User));
                Deps.EventManager.TriggerDiamondAwarded(Deps.LevelController.CurrentLevel
                    .LevelDefinition);
                // Persisting the flag is what stops later refreshes from repeating the award.
                PlayerSettings.SetHappyPassengersDiamondUnlocked(GetDiamondKey(Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, discriminator), true);
            }
        }

        public bool GetDiamondAchieved(LevelDefinition levelDefinition, string discriminator) => PlayerSettings.GetHappyPassengersDiamondUnlocked(GetDiamondKey(levelDefinition, discriminator));

        /// <summary>
        /// A null discriminator uses the bare level UUID; otherwise the key is the UUID, a hyphen
        /// and the discriminator, so one level keeps a separate diamond per discriminator.
        /// </summary>
        private string GetDiamondKey(LevelDefinition levelDefinition, [CanBeNull] string discriminator) =>
            discriminator == null
                ? levelDefinition.Uuid
                : $"{levelDefinition.Uuid}-{discriminator}";

        /// <summary>
        /// Glyph strings returned by GetIconCode(Travel) for each stage of a travel.
        /// </summary>
        private const string waitingOnFirstTrainIcon = "\uF183";
        private const string transferIcon = "\uF554";
        private const string onTrainIcon = "\uE21E";
        private const string destinationReachedIcon = "\uE552";

        public static string GetIconCode(TransportDemandStatus status)
        {
            // Unknown statuses throw NotImplementedException rather than falling back to a default
            // glyph.
            return status switch
            {
                TransportDemandStatus.NonDisclosed => "?",
                TransportDemandStatus.Unsatisfied => "\uE056",
                TransportDemandStatus.FulfillingItineraryPlanned => "\uE057",
                TransportDemandStatus.Fulfilled => "\uE058",
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// The checks are ordered. A fulfilled travel shows the destination glyph even if it still
        /// has a platform or train. A travel on a platform shows the first-train glyph only when
        /// JustStarted, and the transfer glyph otherwise. Null comes back when the travel is on
        /// neither a platform nor a train.
        /// </summary>
        public static string GetIconCode(Travel travel)
        {
            if (travel.Status == TransportDemandStatus.Fulfilled)
            {
                return destinationReachedIcon;
            }
            
            if (travel.CurrentPlatform != null)
            {
                return travel.JustStarted ? waitingOnFirstTrainIcon : transferIcon;
            }

            if (travel.CurrentTrain != null)
            {
                return onTrainIcon;
            }

            return null;
        }

        public Color GetIconColor(TransportDemandStatus status, bool background = false)
        {
            // The background flag picks the background variant of each status color from the
            // shared color set; unknown statuses throw.
            return status switch
            {
                TransportDemandStatus.NonDisclosed => background ? Context.Ctx.Deps.Colors.TransportDemandBackgroundNonDisclosedColor : Context.Ctx.Deps.Colors.TransportDemandNonDisclosedColor,
                TransportDemandStatus.Unsatisfied => background ? Context.Ctx.Deps.Colors.TransportDemandBackgroundUnsatisfiedColor : Context.Ctx.Deps.Colors.TransportDemandUnsatisfiedColor,
                TransportDemandStatus.FulfillingItineraryPlanned => background ? Context.Ctx.Deps.Colors.TransportDemandBackgroundFulfillingColor : Context.Ctx.Deps.Colors.TransportDemandFulfillingColor,
                TransportDemandStatus.Fulfilled => background ? Context.Ctx.Deps.Colors.TransportDemandBackgroundFulfilledColor : Context.Ctx.Deps.Colors.TransportDemandFulfilledColor,
                _ => throw new NotImplementedException()
            };
        }

        public TimeSpan GetDemandStartTime(TransportDemand.TransportDemand demand)
        {
            var currentTime = Context.Ctx.Deps.GameControllers.TimeController.CurrentTime;
            // Builds a time in the current day and hour, at the demand's minute within the hour.
            var startTime = new TimeSpan(currentTime.Days, currentTime.Hours, demand.Minute.Minutes, 0);

            // Steps back an hour when that minute is still ahead, so the result is the latest
            // occurrence not after now. At day 2, 14:10, a demand at minute 45 gives day 2, 13:45;
            // at 14:50 it gives 14:45.
            if (currentTime.Minutes < demand.Minute.Minutes)
            {
                startTime -= TimeSpan.FromHours(1);
            }

            return startTime;
        }

        public void RecalculateOnBackgroundThread(Action recalculation)
        {
            // Only the enqueue that finds the queue empty starts a processor; later enqueues rely
            // on the running loop. The check and the enqueue are one step under the queue's lock.
            bool wasEmpty;
            lock (this.backgroundThreadRecalculations)
            {
                wasEmpty = this.backgroundThreadRecalculations.IsEmpty;
                this.backgroundThreadRecalculations.Enqueue(recalculation);
            }
            if (wasEmpty)
            {
                this.StartCoroutine(this.ProcessBackgroundThreadActions().AsIEnumerator());
            }
        }

        public Building.SurveyOffice.SurveyOffice OfficeForStation(Station station)
        {
            // Returns the first survey office whose Station compares equal to the given one with
            // ==, or null when there is none.
            return Context.Ctx.Deps.PlaceableController.GetModelObjectsOfType<Building.SurveyOffice.SurveyOffice>()
                .FirstOrDefault(surveyOffice => surveyOffice.Station == station);
        }

        private async Task ProcessBackgroundThreadActions()
        {
            // Switches to a background thread before running any recalculation; recalculations run
            // in enqueue order.
            await new WaitForBackgroundThread();
            while (true)
            {
                // An item leaves the queue only after it has run, so the queue stays non-empty
                // while this processor works; the loop ends when that removal leaves the queue
                // empty, so the next enqueue starts a new processor.
                if (!this.backgroundThreadRecalculations.TryPeek(out var recalculation))
                {
                    break;
                }

                // Runs outside the lock, so new enqueues are not held up while a recalculation
                // executes.
                recalculation();
                // The dequeue and emptiness check share the lock with the enqueue side, so an
                // enqueue cannot see a non-empty queue just as this loop is about to exit.
                lock (this.backgroundThreadRecalculations)
                {
                    this.backgroundThreadRecalculations.TryDequeue(out _);
                    if (this.backgroundThreadRecalculations.IsEmpty)
                    {
                        break;
                    }
                }
            }
        }

        private void ProcessMainThreadActions()
        {
            // Drains everything queued in one call, including actions enqueued while draining.
            while (true)
            {
                if (!this.mainThreadActions.TryDequeue(out var action))
                {
                    break;
                }

                action();
            }
        }

        public IEnumerator Clear()
        {
            Debug.Log("Clearing TransportDemandController for " + Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid);
            // Stops coroutines started on this component, including an unfinished
            // BuildSurveyOffices.
            this.StopAllCoroutines();
            // Pending recalculations are dropped without running.
            this.backgroundThreadRecalculations.Clear();
            // Workers see the cancellation only between placeables, so each finishes its current
            // item first.
            this.transportDemandsCancellation?.Cancel();
            if (this.transportDemandsFinished != null)
            {
                // Skipped when no workers were started; otherwise waits for all four flags,
                // bounded by the helper's timeout.
                yield return new WaitUntilWithTimeout(() => this.transportDemandsFinished.All(f => f));
            }
            Debug.Log("All RandomizeBasicTransportDemandsTask finished for " + Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid);
            // Nulled so a later Clear does not wait on flags from this run.
            this.transportDemandsFinished = null;
        }
    }
}
