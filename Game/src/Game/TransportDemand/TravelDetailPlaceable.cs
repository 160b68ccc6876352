/*
 * A canvas panel describing one travel, or, when isNextInstance is set, a preview of the demand's
 * upcoming travel. A preview reads its sections and its possibility from the demand's itinerary
 * instead of the travel's own. Time left and time overdue both come from the travel's start plus
 * one hour minus the game time. The two are mutually exclusive and both null for a preview.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UIElements.Layout;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.TransportDemand
{
    public class TravelDetailPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private Vector3 positionOnBoard;

        public override bool UsingCanvas => true;

        public Travel Travel { get; private set; }
        public string DestinationStationName => transportDemand.Destination.LocalizedName;
        public int CurrentSectionIdx => Travel.CurrentSectionIdx;
        public List<Itinerary.Section> ItinerarySections => IsNextInstance ? Travel.TransportDemand.Itinerary.Sections : Travel.Itinerary.Sections;
        /// <summary>
        /// With a start of 10:00 and a time of 10:40, 20 minutes are left and overdue is null. At
        /// 11:15 TimeLeft is -15, so overdue is 15 minutes, and at exactly 11:00 both are null.
        /// </summary>
        public TimeSpan? TravelTimeLeft => IsNextInstance || TimeLeft <= TimeSpan.Zero ? null : TimeLeft;
        public TimeSpan? TravelTimeOverdue => IsNextInstance || TimeLeft >= TimeSpan.Zero ? null : -TimeLeft;

        public bool PassengerArrivedAtDestination => Travel.Status == TransportDemandStatus.Fulfilled;
        /// <summary>
        /// A preview has no status of its own, so it reports planned or unsatisfied from whether
        /// the demand's itinerary is possible.
        /// </summary>
        public TransportDemandStatus TravelStatus =>
            IsNextInstance ?
                (Travel.TransportDemand.Itinerary.Possible ? TransportDemandStatus.FulfillingItineraryPlanned : TransportDemandStatus.Unsatisfied)
                : Travel.Status;

        public TimeSpan TravelStartTime => Travel.TravelStart;
        TimeSpan TravelEndTime => Travel.TravelStart.Add(TimeSpan.FromHours(1));
        TimeSpan currentTime => Ctx.Deps.GameControllers.TimeController.CurrentTime;
        TimeSpan TimeLeft => TravelEndTime - currentTime;

        TransportDemand transportDemand => Travel.TransportDemand;

        public bool IsNextInstance { get; private set; }

        public TravelDetailPlaceable(Travel travel, Vector3 initialPosition, bool isNextInstance = false)
            : base("Assets/Prefabs/TransportDemands/Travel Detail Panel.prefab", null)
        {
            Travel = travel;
            positionOnBoard = initialPosition;
            IsNextInstance = isNextInstance;
        }

        public Vector3 PlacingPosition => positionOnBoard;
    }
}
