/*
 * Shows and drives the transport demands of one survey office, reading and writing the office's
 * four slots: 0 and 1 basic, 2 advanced, 3 long-haul. Once per game minute it starts a travel for
 * the disclosed demand whose minute matches. When the basic pair is first fulfilled it shows an
 * unlock popup and randomizes the other two. Each demand gets an icon placed by a coroutine, and
 * the saved state reattaches demands to the already nested instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Game.Context;
using Game.GameIcons.Demand;
using Game.Placeables;
using Game.Placeables.Items;
using Game.TransportDemand;
using UnityEngine;
using Utils;

namespace Game.Building.SurveyOffice
{
    public class TransportDemandsPlaceable : AddressablePlaceable, IAutoPositionPlaceable, IGameTickReceiver
    {
        /// <summary>
        /// Half-scaled office grid point shifted 4.5 units down and 62 units right.
        /// </summary>
        public virtual Vector3 PlacingPosition => Board.GameBoard.ScalePoint(Office.GridPoint, 0.5f) + Vector3.down * 4.5f + Vector3.right * 62f;
        public bool IsHovered => officePlaceable.IsHovered;
        public override bool Active => officePlaceable?.Active ?? false;
        public override bool ShouldBeInSavedMap => false;
        public SurveyOffice Office => officePlaceable.Office;
        public override bool ShouldBeSaved => true;
        public override Vector3 CurrentPosition => GameObject.transform.position;
        public List<IPlaceable> NestedPlaceables { get; } = new();
        
        private readonly SurveyOfficePlaceable officePlaceable;
        private Vector3 lastPosition;
        private Vector3? lastGhostsHolderPosition;
        private bool initializedFromLoad;
        private int? lastMinute;
        /// <summary>
        /// Alias of the office's list, so changes here change the office.
        /// </summary>
        private List<TransportDemand.TransportDemand> transportDemands => officePlaceable.Office.TransportDemands;
        
        public TransportDemandsPlaceable(string uuid, SurveyOfficePlaceable officePlaceable, List<TransportDemand.TransportDemand> transportDemands = null) : base("Assets/Prefabs/Building/SurveyOffice/Travel Demands View.prefab", uuid)
        {
            this.officePlaceable = officePlaceable;
            // Given demands are appended after the entries the office list already has; both event
            // subscriptions are removed in Destroy.
            if (transportDemands != null && officePlaceable != null)
            {
                this.transportDemands.AddRange(transportDemands);
            }
            Ctx.Deps.EventManager.LocalizationChanged += OnLocalizationChanged;
            Ctx.Deps.EventManager.TransportDemandFulfilled += OnTransportDemandFulfilled;
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);

            // Skipped when the saved state's Load has already started icon placement for this
            // instance, so icons are not placed twice.
            if (!initializedFromLoad)
            {
                PlaceTransportDemandsCoroutine();
            }
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedTransportDemandsPlaceable(this);
        }

        /// <summary>
        /// Each slot draws a random minute; slots are ordered by it and the n-th (from 0) gets 10
        /// times n extra minutes, so successive starts are at least 10 minutes apart. Example:
        /// draws 7, 3, 15, 4 for slots 0 to 3 give order 1, 3, 0, 2 and starts 3, 14, 27, 45.
        /// </summary>
        public void GenerateTransportDemands()
        {
            Dictionary<int, int> minuteMap = new Dictionary<int, int>();

            for (int i = 0; i < 4; i++)
            {
                minuteMap[i] = RandomUtils.Random.Next(20);
            }

            int j = 0;

            foreach ((int i, int minute) in minuteMap.OrderBy(p => p.Value))
            {
                TimeSpan travelStart = TimeSpan.FromMinutes(minute) + j++ * TimeSpan.FromMinutes(10);
                Office.TransportDemands[i] = new TransportDemand.TransportDemand(Office.Station, travelStart);
            }
        }

        /// <summary>
        /// Each basic slot first tries its narrow bounds when the station is active, then walks its
        /// fallback bounds in order; || stops at the first Randomize that succeeds, and the last
        /// fallback passes true as third argument.
        /// </summary>
        public void RandomizeBasicTransportDemands()
        {
            Debug.Log($"Randomizing basic demands for {Office.Station}");
            
            TransportDemand.TransportDemand demand1 = Office.TransportDemands[0];
            bool success = false;

            if (Office.Station.Active)
            {
                success = demand1.Randomize(0, 2.5f);
            }

            if (!success)
            {
                success = demand1.Randomize(0, 5)
                    || demand1.Randomize(5, 10)
                    || demand1.Randomize(10, 20)
                    || demand1.Randomize(20, 40)
                    || demand1.Randomize(0, 60, true);
            }

            TransportDemand.TransportDemand demand2 = Office.TransportDemands[1];
            success = false;
            
            if (Office.Station.Active)
            {
                success = demand2.Randomize(2.5f, 10f);
            }
            
            if (!success)
            {
                success = demand2.Randomize(5, 20)
                          || demand2.Randomize(0, 5)
                          || demand2.Randomize(20, 40)
                          || demand2.Randomize(0, 60, true);
            }
        }

        /// <summary>
        /// Acts only for demands from this office's station, when slots 0 and 1 are fulfilled,
        /// slots 2 and 3 are still non-disclosed and this is the first fulfilment.
        /// </summary>
        private void OnTransportDemandFulfilled(TransportDemand.TransportDemand transportDemand, TransportDemandStatus previousStatus, bool firstTime)
        {
            if (transportDemand.Origin != Office.Station)
            {
                return;
            }

            if (Office.TransportDemands[0].Status != TransportDemandStatus.Fulfilled || Office.TransportDemands[1].Status != TransportDemandStatus.Fulfilled)
            {
                return;
            }

            if (Office.TransportDemands[2].Status != TransportDemandStatus.NonDisclosed || Office.TransportDemands[3].Status != TransportDemandStatus.NonDisclosed)
            {
                return;
            }

            if (!firstTime)
            {
                return;
            }

            // CreateCustom may return null; then no popup shows, but the advanced demands are
            // still randomized.
            Hud.Notification.UnlockPopup uiController = Hud.ModalDialogUiController.CreateCustom<Hud.Notification.UnlockPopup>();
            uiController?.Show(      title: null,
                description: null,
                unlockableType: Hud.Notification.UnlockPopup.UnlockableType.TransportDemand,
                iconCode: "\uF118",
                transportDemand.Origin);
            
            RandomizeAdvancedTransportDemands();
        }

        private void RandomizeAdvancedTransportDemands()
        {
            RandomizeAdvancedDemand(Office.TransportDemands[2]);
            RandomizeLonghaulDemand(Office.TransportDemands[3]);
        }

        /// <summary>
        /// An equal-weight roulette spin sets the flag for the first attempt; on failure three
        /// fallbacks run in order and the method returns whether any succeeded.
        /// </summary>
        public bool RandomizeAdvancedDemand(TransportDemand.TransportDemand advancedDemand)
        {
            bool farAway = RandomUtils.RouletteWheel(50, 50) == 1;

            if (!advancedDemand.Randomize(20, 40, nonConnectedOnly: farAway))
            {
                return advancedDemand.Randomize(20, 60, true)
                    || advancedDemand.Randomize(   0, 20, true)
                    || advancedDemand.Randomize(0, 20);
            }

            return true;
        }

        public bool RandomizeLonghaulDemand(TransportDemand.TransportDemand advancedDemand)
        {
            bool farAway = RandomUtils.RouletteWheel(50, 50) == 1;

            // Same scheme, but the spin result is the fourth argument and the fallbacks differ.
            if (!advancedDemand.Randomize(20, 60, true, farAway))
            {
                return advancedDemand.Randomize(0, 20, true)
                    || advancedDemand.Randomize(20, 40)
                    || advancedDemand.Randomize(0, 20);
            }

            return true;
        }

        private void PlaceTransportDemandsCoroutine()
        {
            Ctx.Deps.PlaceableController.StartCoroutine(PlaceTransportDemands().AsIEnumerator());
        }
        
        private async Task PlaceTransportDemands()
        {
            // Icons are placed one at a time, each awaited before the next; null slots, as all
            // four are before GenerateTransportDemands runs, are skipped.
            foreach (TransportDemand.TransportDemand demand in Office.TransportDemands)
            {
                if (demand == null)
                {
                    continue;
                }

                DemandIconPlaceable demandIconPlaceable = new DemandIconPlaceable(demand, officePlaceable);
                NestedPlaceables.Add(demandIconPlaceable);
                await Ctx.Deps.PlaceableController.PlaceTask(demandIconPlaceable);
            }
        }
        
        private async void OnLocalizationChanged(UnityEngine.Localization.Locale locale)
        {
            if (transportDemands.Count == 0)
            {
                return;
            }

            await UpdatePlaceablePositionLate();
        }

        private async Task UpdatePlaceablePositionLate()
        {
            await new WaitForUpdate();
        }

        public void OnSparseFixedUpdate()
        {
            // lastMinute starts null, so the first call always runs OnNextMinute; after that it
            // runs once each time the minute component changes.
            if (Ctx.Deps.GameControllers.TimeController.CurrentTime.Minutes != lastMinute)
            {
                lastMinute = Ctx.Deps.GameControllers.TimeController.CurrentTime.Minutes;
                OnNextMinute();
            }
        }

        private void OnNextMinute()
        {
            // Matches on the TimeSpan minute component (0 to 59), so a demand starting at 45
            // minutes fires at minute 45 of every hour; SingleOrDefault throws unless at most one
            // disclosed demand matches.
            TransportDemand.TransportDemand transportDemand = Office.TransportDemands.SingleOrDefault(demand => demand is { Status: not TransportDemandStatus.NonDisclosed } && demand.Minute.Minutes == lastMinute);

            if (transportDemand == null)
            {
                return;
            }
            
            // Window start for the current day and hour at the demand's minute; e.g. day 2, hour
            // 7, minute 45 gives 2.07:45:00.
            TimeSpan travelStart = new TimeSpan(Ctx.Deps.GameControllers.TimeController.CurrentTime.Days, Ctx.Deps.GameControllers.TimeController.CurrentTime.Hours, transportDemand.Minute.Minutes, 0);
            
            // If the latest travel already has this start the window was handled, e.g. when a
            // fresh instance with null lastMinute sees the same minute again.
            if (transportDemand.Travels.LastOrDefault()?.TravelStart == travelStart)
            {
                return;
            }

            // Earlier travels still on board and planned or unsatisfied are told their window
            // elapsed, even when a station is inactive.
            transportDemand.Travels
                .Where(t => t.OnBoard)
                .Where(t => t.Status is TransportDemandStatus.FulfillingItineraryPlanned or TransportDemandStatus.Unsatisfied)
                .ForEach(t => t.OnTravelWindowElapsed());

            if (!transportDemand.Origin.Active)
            {
                return;
            }
            
            if (!transportDemand.Destination.Active)
            {
                return;
            }
            
            Travel newTravel = new Travel(transportDemand, travelStart);

            // A failed spawn skips embarking and itinerary recalculation.
            if (!newTravel.Spawn())
            {
                return;
            }

            newTravel.EmbarkTrainAtStation();
            transportDemand.RecalculateItinerary();
        }
        
        public override void Destroy()
        {
            // Unsubscribes the constructor's handlers, so the event manager stops calling into a
            // destroyed instance.
            Ctx.Deps.EventManager.LocalizationChanged -= OnLocalizationChanged;
            Ctx.Deps.EventManager.TransportDemandFulfilled -= OnTransportDemandFulfilled;
            
            base.Destroy();
        }

        [Serializable]
        public class SavedTransportDemandsPlaceable : SavedAddressablePlaceable
        {
            protected PlaceableController.SavedPlaceableReference officePlaceableReference;

            protected readonly List<TransportDemand.TransportDemand.SavedTransportDemand> transportDemands = new();
            public override int LoadingSequence => 1;

            private SavedTransportDemandsPlaceable()
            {
            }

            public SavedTransportDemandsPlaceable(TransportDemandsPlaceable transportDemandsPlaceable) : base(transportDemandsPlaceable)
            {
                SurveyOfficePlaceable officePlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<SurveyOfficePlaceable>().SingleOrDefault(placeable => placeable.Office == transportDemandsPlaceable.Office);
                officePlaceableReference = new PlaceableController.SavedPlaceableReference(officePlaceable);
                
                foreach (TransportDemand.TransportDemand transportDemand in transportDemandsPlaceable.transportDemands)
                {
                    transportDemands.Add(new TransportDemand.TransportDemand.SavedTransportDemand(transportDemand));
                }
                
                Position = transportDemandsPlaceable.PlacingPosition;
            }

            public override IPlaceable Load()
            {
                List<TransportDemand.TransportDemand> loadedTransportDemands = transportDemands.Select(transportDemand => transportDemand.Load()).ToList();

                SurveyOfficePlaceable officePlaceableLoaded = officePlaceableReference.GetLoaded<SurveyOfficePlaceable>();
                
                // Clear then AddRange replaces the four empty slots with the loaded demands, in
                // saved order.
                officePlaceableLoaded.Office.TransportDemands.Clear();
                officePlaceableLoaded.Office.TransportDemands.AddRange(loadedTransportDemands);
                
                // Single needs exactly one nested demands placeable, which exists only after the
                // office placeable's PlaceObject has run.
                TransportDemandsPlaceable transportDemandsPlaceableLoaded = officePlaceableLoaded.NestedPlaceables.OfType<TransportDemandsPlaceable>().Single();
                
                transportDemandsPlaceableLoaded.PlaceTransportDemandsCoroutine();
                
                transportDemandsPlaceableLoaded.initializedFromLoad = true;

                // Returns null because the nested instance created by the office placeable is
                // reused instead of a new one.
                return null;
            }
        }
    }
}
