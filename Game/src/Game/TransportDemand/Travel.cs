/*
 * Tracks one passenger trip for a transport demand: its itinerary, its status, the section in
 * progress and whether the passenger is on a platform or a train. Spawn registers the travel with
 * its demand, plans the itinerary from the current game time, puts the passenger on an origin
 * platform and creates its TravelPlaceable. Train arrivals then drive EmbarkTrain and
 * DisembarkTrain, which move the passenger between CurrentPlatform and CurrentTrain. Finish or
 * OnTravelWindowElapsed end the travel, refresh the demand's overall status and fade the placeable
 * out. Contract and schedule events recalculate the itinerary and refresh status only when its
 * possibility flips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Utils;

namespace Game.TransportDemand
{
    public class Travel
    {
        public Train.Train CurrentTrain = null;
        public Platform CurrentPlatform = null;

        public string Uuid { get; }

        public TransportDemand TransportDemand { get; }
        public TransportDemandStatus Status { get; private set; }

        public Itinerary Itinerary { get; private set; }

        public bool JustStarted => CurrentSectionIdx == 0;

        public int CurrentSectionIdx { get; private set; }
        /// <summary>
        /// Null when there is no itinerary or the index has moved past the last section, because
        /// the lifted comparison with a null count is false.
        /// </summary>
        public Itinerary.Section? CurrentSection =>
            CurrentSectionIdx < Itinerary?.Sections.Count ? Itinerary.Sections[CurrentSectionIdx] : null;

        public TimeSpan TravelStart { get; private set; }

        /// <summary>
        /// Set by Spawn. The event handlers below return early while it is false, and SavedTravel
        /// does not store it.
        /// </summary>
        public bool OnBoard { get; set; } = false;

        public class SavedTravel
        {
            string uuid;
            Itinerary.SavedItinerary itinerary;
            TransportDemandStatus status;
            Railroad.SavedNodeNameReference currentPlatform;
            Train.Train.SavedTrainReference currentTrain;
            int currentSectionIdx;
            TimeSpan travelStart;

            private SavedTravel()
            {
            }

            public SavedTravel(Travel travel)
            {
                this.uuid = travel.Uuid;
                this.itinerary = new Itinerary.SavedItinerary(travel.Itinerary);
                this.status = travel.Status;
                // The platform is saved by its connection node. A connection that is not a Node is
                // saved as an empty reference.
                this.currentPlatform = new SavedNodeNameReference(travel.CurrentPlatform?.Connection as Node);
                this.currentTrain = new Train.Train.SavedTrainReference(travel.CurrentTrain);
                this.currentSectionIdx = travel.CurrentSectionIdx;
                this.travelStart = travel.TravelStart;
            }

            public Travel Load(TransportDemand transportDemand)
            {
                return new Travel(transportDemand, travelStart, uuid)
                {
                    Itinerary = itinerary.Load() ?? new Itinerary(transportDemand.Origin, transportDemand.Destination, transportDemand.LongHaul),
                    Status = status,
                    CurrentPlatform = ((currentPlatform.GetNode() as IPlatformConnection)?.Platform),
                    CurrentTrain = currentTrain.Load(),
                    CurrentSectionIdx = currentSectionIdx,
                    TravelStart = travelStart
                };
            }
        }

        public Travel(TransportDemand transportDemand, TimeSpan travelStart, string uuid = null)
        {
            this.Uuid = uuid ?? Guid.NewGuid().ToString();
            this.TransportDemand = transportDemand;
            this.TravelStart = travelStart;
        }

        public bool Spawn()
        {
            // The travel joins the demand's list before its itinerary is planned.
            TransportDemand.Travels.Add(this);
            Itinerary = new Itinerary(TransportDemand.Origin, TransportDemand.Destination, TransportDemand.LongHaul);
            Itinerary.Calculate(Ctx.Deps.GameControllers.TimeController.CurrentTime);
            Status = Itinerary.Possible ? TransportDemandStatus.FulfillingItineraryPlanned : TransportDemandStatus.Unsatisfied;
            CurrentSectionIdx = 0;

            // By default passenger will be standing in the middle of the station, at the waiting place next to the sign
            var currentVisit = CurrentSection?.EmbarkAt;
            // Without a planned embark platform, the passenger waits on the first active track's
            // platform at the origin. First throws if the origin has no active track.
            CurrentPlatform = currentVisit?.Platform == null
                ? TransportDemand.Origin.Tracks.Values.First(t => t.Active).Platform
                : currentVisit.Platform.Platform;

            Ctx.Deps.PlaceableController.PlaceCoroutine(new TravelPlaceable(this));
            OnBoard = true;
            return true;
        }

        public bool DisembarkTrain(Train.Train train, StationVisit scheduledVisit)
        {
            // Only the train carrying the passenger, at the visit that ends the current section,
            // can set the passenger down.
            if (CurrentTrain != train)
                return false;

            if (scheduledVisit == null)
                return false;

            if (CurrentSection?.DisembarkAt != scheduledVisit)
                return false;

            // Recalculation can replace the sections, so the disembark visit is checked again
            // afterwards.
            Itinerary.Recalculate(Ctx.Deps.GameControllers.TimeController.CurrentTime, scheduledVisit.Station, train);
            RefreshStatus();

            if (CurrentSection?.DisembarkAt != scheduledVisit)
                return false;

            // A long-haul passenger stays aboard on the last section, so Finish ends the trip once
            // that train is disposed at the destination.
            if (TransportDemand.LongHaul && CurrentSectionIdx == (Itinerary?.Sections.Count ?? 0) - 1)
                return false;

            CurrentTrain = null;
            CurrentPlatform = train.LastVisited.Platform.Platform;
            CurrentSectionIdx++;
            // The passenger moves to the next section's embark platform. After the last section
            // CurrentSection is null, so the passenger stays on the arrival platform.
            CurrentPlatform = CurrentSection?.EmbarkAt.Platform.Platform ?? CurrentPlatform;

            return true;
        }

        public bool EmbarkTrain(Train.Train train, StationVisit scheduledVisit, bool recalculateIfImpossible = true)
        {
            if (CurrentPlatform == null)
                return false;

            if (scheduledVisit == null)
                return false;

            if (scheduledVisit.Station != CurrentPlatform.Station)
                return false;

            // The recalculation starts from the passenger's station with no current train. Passing
            // false skips it, as EmbarkTrainAtStation does.
            if (recalculateIfImpossible && !Itinerary.Possible && scheduledVisit.Station == CurrentPlatform.Station)
            {
                // Passenger may have arrived to station as unsatisfied, and now the current train got a "shortstop",
                // making the passenger's itinerary doable => possibility retrospective recalculation
                Itinerary.Recalculate(Ctx.Deps.GameControllers.TimeController.CurrentTime, CurrentPlatform.Station, null);
            }

            RefreshStatus();

            // Boarding happens only at the exact embark visit of the current section, so a train
            // at the right station but on another visit is refused.
            if (CurrentSection?.EmbarkAt != scheduledVisit) return false;

            CurrentTrain = train;
            CurrentPlatform = null;

            return true;
        }

        public bool EmbarkTrainAtStation()
        {
            // CurrentPlatform must be set. Every train on every track of the station is tried with
            // its last scheduled visit, and FirstOrDefault stops at the first one that accepts the
            // passenger.
            var train = CurrentPlatform.Station.Tracks.Values.SelectMany(t => t.Trains).FirstOrDefault(t => EmbarkTrain(t, t.LastStationBySchedule(), false));
            return train != null;
        }

        public bool Finish()
        {
            // Long-haul travels end only when their train has been disposed after reaching the destination sink
            var earlySinkForLongHaul = TransportDemand.LongHaul
                                       && CurrentTrain?.TrainType is TrainType.IC or TrainType.REG
                                       && CurrentTrain.LastVisited?.Station == TransportDemand.Destination
                                       && CurrentTrain.Disposed;

            // A regular travel ends once the passenger stands on a destination platform. A
            // long-haul travel ends only when an IC or REG train whose last visit was the
            // destination has been disposed.
            if (TransportDemand.LongHaul ? !earlySinkForLongHaul : CurrentPlatform?.Station != TransportDemand.Destination)
            {
                return false;
            }

            // An unsatisfied travel stays unsatisfied; any other status becomes Fulfilled.
            if (Status != TransportDemandStatus.Unsatisfied)
                Status = TransportDemandStatus.Fulfilled;

            TransportDemand.RefreshOverallStatus();
            DisposePlaceable();
            return true;
        }

        void RefreshStatus()
        {
            // Unsatisfied is upgraded only while the window is open: with a start of 10:00 and a
            // time of 10:30, 11:00 > 10:30, so the status becomes planned, but at 11:00 it stays.
            // Planned drops to Unsatisfied when the itinerary becomes impossible, and Fulfilled is
            // never changed here.
            Status = Status switch
            {
                TransportDemandStatus.Unsatisfied when
                        (Itinerary.Possible && (TravelStart + TimeSpan.FromHours(1) > Ctx.Deps.GameControllers.TimeController.CurrentTime)) =>
                    TransportDemandStatus.FulfillingItineraryPlanned,
                TransportDemandStatus.FulfillingItineraryPlanned when !Itinerary.Possible =>
                    TransportDemandStatus.Unsatisfied,
                _ => Status
            };
        }

        public void OnTravelWindowElapsed()
        {
            // Unlike Finish, this sets Unsatisfied regardless of the current status.
            Status = TransportDemandStatus.Unsatisfied;
            DisposePlaceable();
            TransportDemand.RefreshOverallStatus();
        }

        public void OnContractAccepted()
        {
            if (!OnBoard)
                return;

            var wasItineraryPossible = Itinerary.Possible;
            // RefreshStatus runs only when the itinerary's possibility changed, compared with the
            // value captured before the call.
            Itinerary.OnContractAccepted(Ctx.Deps.GameControllers.TimeController.CurrentTime, CurrentSectionIdx, CurrentTrain);

            if (Itinerary.Possible != wasItineraryPossible)
            {
                RefreshStatus();
            }
        }

        public void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> updatedVisits)
        {
            if (!OnBoard)
                return;

            var wasItineraryPossible = Itinerary.Possible;

            Itinerary.OnTrainScheduleChanged(Ctx.Deps.GameControllers.TimeController.CurrentTime, CurrentSectionIdx, CurrentTrain, train, updatedVisits);

            if (Itinerary.Possible != wasItineraryPossible)
            {
                RefreshStatus();
            }
        }

        public void OnContractRejected()
        {
            if (!OnBoard)
                return;

            var wasItineraryPossible = Itinerary.Possible;

            Itinerary.OnContractRejected(Ctx.Deps.GameControllers.TimeController.CurrentTime, CurrentSectionIdx, CurrentTrain);
            if (Itinerary.Possible != wasItineraryPossible)
            {
                RefreshStatus();
            }
        }

        void DisposePlaceable()
        {
            // At most one placeable is expected per travel, because SingleOrDefault is used.
            Ctx.Deps.PlaceableController.GetPlaceablesOfType<TravelPlaceable>()
                .SingleOrDefault(placeable => placeable.Travel == this)
                ?.FadeOutAndDestroy();
        }
    }
}
