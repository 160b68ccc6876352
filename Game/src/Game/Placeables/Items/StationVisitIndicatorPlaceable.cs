/*
 * Canvas marker for one station visit, stacked with the other visits that share the same station
 * and platform. It sits at the start of the platform's track, or at the station sign when there is
 * no platform, and its placing position adds the offset given by its group. Within a group, visits
 * are ordered by the ticks of the visit's To time. PlatformChanged asks the placeable controller
 * to regroup the marker.
 */
using System;
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class StationVisitIndicatorPlaceable : AddressablePlaceable, IAutoPositionPlaceable, IStackingPlaceable, IFocusViewCollisionStaticPlaceable
    {
        /// <summary>
        /// Horizontal step of 90 units between stacked markers.
        /// </summary>
        private readonly Vector3 offset = new Vector3(90, 0, 0);
        public readonly StationVisit stationVisit;
        private readonly int ordinal;

        public Vector3 PlacingPosition => CurrentPosition + OffsetInGroup;

        public override bool UsingCanvas => true;

        public override Vector3 CurrentPosition
        {
            get
            {
                if (stationVisit.Platform == null)
                {
                    // Without a platform, the marker sits at the station sign.
                    return stationVisit.Station.StationSign.GetPosition();
                }
                var platformTrack = (Track) stationVisit.Platform.PlatformConnection;
                // Position at the track's first end point, at distance 0 along the route.
                return platformTrack.GetWorldPositionEnRoute(platformTrack.EndPoints[0].GridPoint, 0f);
            }
            
        }

        /// <summary>
        /// Shows the localised any-platform text when no platform is assigned.
        /// </summary>
        public string PlatformText => stationVisit.Platform == null ? Ctx.Deps.LocalizationController.LsAnyPlatform.GetLocalizedString() : stationVisit.Platform.Platform.StationNumber.ToString();
        
        public Color StationSignColor => Colors.GetStationColor(stationVisit.Station);

        /// <summary>
        /// The contrast test on the station colour picks which of the two content colours is used
        /// for text on the sign.
        /// </summary>
        public Color StationTextColor =>
            Colors.GetStationColorRequireContrast(stationVisit.Station, false)
                ? Ctx.Deps.Colors.ContentDefaultColor
                : Ctx.Deps.Colors.ContentDefaultContrastColor;
        
        public string Ordinal => ordinal.ToString();

        private bool highlight;
        private bool visible;
        /// <summary>
        /// Every assignment triggers Refresh, even when the value is unchanged.
        /// </summary>
        public bool Highlight
        {
            get => highlight;
            set
            {
                highlight = value;
                Refresh();
            }
        }

        public StationVisitIndicatorPlaceable(StationVisit stationVisit, int ordinal) :
                base("Assets/Prefabs/Placeables/Focus Views/Station Visit Indicator View.prefab")
        {
            this.stationVisit = stationVisit;
            this.ordinal = ordinal;
        }

        protected StationVisitIndicatorPlaceable(StationVisit stationVisit, int ordinal, string address) :
                base(address)
        {
            this.stationVisit = stationVisit;
            this.ordinal = ordinal;
        }

        /// <summary>
        /// Example: To ticks of 100 against 200 give a negative result, so the earlier visit sorts
        /// first.
        /// </summary>
        public int CompareTo(IStackingPlaceable other)
        {
            return StackSortingOrder.CompareTo(other.StackSortingOrder);
        }

        public PlaceableStackingGroup Group { get; set; }

        /// <summary>
        /// Visible only while the placeable is also Active.
        /// </summary>
        public bool Visible
        { 
            get => Active && visible; 
            set => visible = value; 
        }

        public Vector3 OffsetInGroup { get; set; }

        public int OffsetInGroupIndex { get; set; }

        public bool AlwaysExpanded => true;

        public Vector3 OffsetStep => offset;
        /// <summary>
        /// A null station or platform adds an empty string, so visits with equal station and
        /// platform strings share a group.
        /// </summary>
        public string GroupId =>
            stationVisit.Station?.ToString() + stationVisit.Platform?.ToString();

        /// <summary>
        /// It has no setter and neither constructor assigns it, so it stays false.
        /// </summary>
        public bool RequiresGroupToBeExpanded { get; }

        public long StackSortingOrder => stationVisit.To.Ticks;
        
        public int SortingOrderByIndexInGroup { get; set; }

        /// <summary>
        /// Should follow any platform change, because GroupId depends on the platform.
        /// </summary>
        public void PlatformChanged()
        {
            Ctx.Deps.PlaceableController.ChangeStackingPlaceableGroup(this);
        }
    }
}
