/*
 * A canvas panel that shows one transport demand: its status, its stations, its one-hour window,
 * the travel running in that window, and whether the last travel arrived late. Apart from the
 * demand reference, the initial board position and the disclosure flag set in the constructor,
 * every value is recomputed on each read from the demand, the controllers and the game clock.
 * CurrentTravel is the pivot: the train, platform, station-visit, icon and travel-status
 * properties all derive from it. When no travel exists, they fall back to null or Unsatisfied.
 * FocusOnCurrentPassenger uses the same travel to move the camera and highlight its travel view.
 */
using System.Linq;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Board;
using UnityEngine;
using Utils;

namespace Game.TransportDemand
{
    public class TransportDemandDetailPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private TransportDemand transportDemand;

        private Vector3 positionOnBoard;
        public override bool UsingCanvas => true;

        public TransportDemandStatus CurrentDemandStatus => transportDemand.Status;
        public Station OriginStation => transportDemand.Origin;
        public Station DestinationStation => transportDemand.Destination;

        public System.TimeSpan StartTime => Ctx.Deps.TransportDemandsController.GetDemandStartTime(transportDemand);
        /// <summary>
        /// The window is exactly one hour, so a start of 08:00 gives an end of 09:00.
        /// </summary>
        public System.TimeSpan EndTime => StartTime.Add(System.TimeSpan.FromHours(1));

        public string DemandTimeLeftText => demandTimeLeft.TimeHHMM();

        /// <summary>
        /// Hours left as a fraction, from EndTime minus the game time: 45 minutes left gives 0.75.
        /// It turns negative once the window has passed.
        /// </summary>
        public float DemandTimeLeftTotal => (float)(demandTimeLeft.TotalMinutes / 60.0);

        public TransportDemandStatus CurrentTravelStatus => CurrentTravel?.Status ?? TransportDemandStatus.Unsatisfied;

        public Train.Train TravelCurrentTrain => CurrentTravel?.CurrentTrain;

        public Platform TravelCurrentPlatform => CurrentTravel?.CurrentPlatform;

        public string CurrentTravelIcon => CurrentTravel == null ? null : TransportDemandsController.GetIconCode(CurrentTravel);

        public Color CurrentTravelIconColor => Ctx.Deps.TransportDemandsController.GetIconColor(CurrentTravelStatus);

        /// <summary>
        /// Null while the passenger is not on a platform. If the platform's station is the current
        /// section's embark station, the embark visit is returned; otherwise the disembark visit
        /// is.
        /// </summary>
        public Schedule.StationVisit TravelCurrentStationVisit =>
            TravelCurrentPlatform == null
                ? null
                : TravelCurrentPlatform.Station == CurrentTravel?.CurrentSection?.EmbarkAt.Station
                    ? CurrentTravel?.CurrentSection?.EmbarkAt
                    : CurrentTravel?.CurrentSection?.DisembarkAt;

        /// <summary>
        /// JustStarted holds only while the travel is still on its first section, so a later stop
        /// at the origin station does not count.
        /// </summary>
        public bool TravelAtOriginPlatform => TravelCurrentPlatform != null &&
                                              TravelCurrentPlatform.Station == OriginStation &&
                                              CurrentTravel.JustStarted;

        public bool TravelAtDestinationPlatform => TravelCurrentPlatform != null &&
                                                   TravelCurrentPlatform.Station == DestinationStation;

        /// <summary>
        /// True when the passenger is neither on a train nor on a platform while the demand is in
        /// the planned state.
        /// </summary>
        public bool WaitingToStartTravel => TravelCurrentTrain == null && TravelCurrentPlatform == null &&
                                            CurrentDemandStatus == TransportDemandStatus.FulfillingItineraryPlanned;

        /// <summary>
        /// A demand with no itinerary at all counts as having no connection.
        /// </summary>
        public bool NoTrainConnection => !(transportDemand.Itinerary?.Possible ?? false);

        public bool LastTravelDelayed
        {
            // Judges the latest travel if it is fulfilled, and otherwise the travel before it. Its
            // planned end is its start plus one hour. For example, a start of 10:00 gives a
            // planned end of 11:00, and an actual arrival at 11:05 is 5 minutes late, which
            // returns true.
            get
            {
                if (transportDemand.Travels.Count == 0)
                    return false;

                var travel = transportDemand.Travels.Last();
                Itinerary.Section lastSection;
                if (travel.Status == TransportDemandStatus.Fulfilled)
                {
                    if (!travel.Itinerary.Possible)
                        return false;

                    lastSection = travel.Itinerary.Sections.Last();
                }
                else
                {
                    // A single travel that is not yet fulfilled leaves no earlier travel to judge.
                    if (transportDemand.Travels.Count == 1)
                        return false;

                    travel = transportDemand.Travels[transportDemand.Travels.Count - 2];
                    if (travel.Itinerary == null || !travel.Itinerary.Possible)
                        return false;

                    lastSection = travel.Itinerary.Sections.Last();
                }

                var plannedEnd = travel.TravelStart + System.TimeSpan.FromHours(1);
                // Still unfulfilled after its planned end counts as delayed without looking at the
                // train.
                if (currentTime > plannedEnd && travel.Status != TransportDemandStatus.Fulfilled)
                {
                    return true;
                }

                // Estimate when the train actually arrived at the disembark station
                // by picking its last actual visit there
                var actualEnd = lastSection.Train.ActualVisits
                    .LastOrDefault(visit => visit.Station == lastSection.DisembarkAt.Station)?.From;
                // If the train has no recorded visit at the disembark station, actualEnd is null,
                // the lifted comparison is false, and the travel is not reported as delayed.
                return (actualEnd - plannedEnd)?.TotalMinutes > 0;
            }
        }

        public Color IntermediaryStationTextColor {
            get {
                // A null station is passed when the passenger is not on a platform. The contrast
                // colour is used unless colored signs are on and the station colour requires
                // contrast.
                if (!Ctx.Deps.InterfaceController.ColoredStationSigns
                    || !Colors.GetStationColorRequireContrast(TravelCurrentPlatform?.Station))
                {
                    return Ctx.Deps.Colors.ContentDefaultContrastColor;
                }

                return Ctx.Deps.Colors.DefaultColor;
            }
        }

        public bool OriginStationIconColorContrast =>
            Ctx.Deps.InterfaceController.ColoredStationSigns &&
            !Colors.GetStationColorRequireContrast(OriginStation);

        public bool DestinationStationIconColorContrast =>
            Ctx.Deps.InterfaceController.ColoredStationSigns &&
            !Colors.GetStationColorRequireContrast(DestinationStation);

        public bool ShowSinkIndicator => transportDemand.LongHaul;

        public long Reward => transportDemand.Reward;

        public bool RewardPaid => transportDemand.RewardPaid;

        /// <summary>
        /// The first travel in list order that starts at or after the demand's start time. Spawn
        /// appends to this list, so earlier travels come first.
        /// </summary>
        public Travel CurrentTravel => transportDemand.Travels.FirstOrDefault(travel => travel.TravelStart >= StartTime);
        /// <summary>
        /// Each read builds a new travel starting at EndTime. It is not added to the demand's list
        /// until Spawn is called on it.
        /// </summary>
        public Travel NextTravel => new Travel(transportDemand, EndTime);
        System.TimeSpan demandTimeLeft => EndTime - currentTime;
        System.TimeSpan currentTime => Ctx.Deps.GameControllers.TimeController.CurrentTime;

        public bool DisclosedAfterOthersFulfilled { get; }

        public TransportDemandDetailPlaceable(TransportDemand transportDemand, Vector3 initialPosition)
            : base("Assets/Prefabs/TransportDemands/Transport Demand Detail Panel.prefab", null)
        {
            this.transportDemand = transportDemand;
            this.positionOnBoard = initialPosition;
            var office = Ctx.Deps.TransportDemandsController.OfficeForStation(transportDemand.Origin);
            // True only when the demand sits at index 2 or later in its origin office's list. A
            // missing office, or a demand not found (index -1), yields false.
            this.DisclosedAfterOthersFulfilled = office?.TransportDemands.IndexOf(transportDemand) > 1;
        }

        public void FocusOnCurrentPassenger()
        {
            // The platform is preferred over the train for the camera target. Afterwards a
            // pointer-enter on the matching TravelView highlights the passenger, and
            // SingleOrDefault expects at most one placeable per travel.
            if (CurrentTravel == null)
                return;

            if (CurrentTravel.CurrentPlatform != null)
            {
                Ctx.Deps.CameraController.FocusToBounds(CurrentTravel.CurrentPlatform.BoardNode.GetBounds());
            }
            else if (CurrentTravel.CurrentTrain?.BoardTrain != null)
            {
                Ctx.Deps.CameraController.FocusToBounds(CurrentTravel.CurrentTrain.BoardTrain.GetBounds());
            }

            Ctx.Deps.PlaceableController.GetPlaceablesOfType<TravelPlaceable>()
                .SingleOrDefault(placeable => placeable.Travel == CurrentTravel)
                ?.GetBoardObject<TravelView>()
                ?.OnPointerEnter(null);
        }


        public Vector3 PlacingPosition => positionOnBoard;
    }
}
