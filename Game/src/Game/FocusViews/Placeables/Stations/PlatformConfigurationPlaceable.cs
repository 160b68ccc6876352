/*
 * Models the configuration panel for one station platform: its header colours and name, which end
 * of the platform's track counts as west/south and which as east/north, and whether each end has a
 * sink or may get one. It can move the platform to another station, renumbering it and firing
 * bulldozed and built events around the move. It can also add or remove a sink at either end
 * through the game board, and adding one clears a sink at the other end. On construction it places
 * a track path highlight for the platform's connection, and Destroy removes that highlight along
 * with the panel.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.FocusViews.Placeables.Stations
{
    public class PlatformConfigurationPlaceable : AddressablePlaceable, IPlaceableContainer, ISavedPositionPlaceable
    {
        public override bool UsingCanvas => true;
        public List<IPlaceable> NestedPlaceables { get; } = new List<IPlaceable>();
        private readonly Platform platform;
        private TrackPathPlaceable trackPathPlaceable;
        /// <summary>
        /// The position cache key is the platform name with a "_config" suffix.
        /// </summary>
        public string KeyForPositionCache => platform.Name + "_config";
        public Node NodeForPositionCache => platform;
        public Color StationSignColor => Colors.GetStationColor(platform.Station);
        public Color StationTextColor
        {
            get 
            {
                // A station colour that reports needing contrast gets the default content colour;
                // any other colour gets the contrast colour.
                if (Colors.GetStationColorRequireContrast(platform.Station, false))
                {
                    return Ctx.Deps.Colors.ContentDefaultColor;
                }
                
                return Ctx.Deps.Colors.ContentDefaultContrastColor;
            }
        }
        public string StationName => AssignedStation.LocalizedName;
        public int PlatformNumber => platform.StationNumber;
        public Station AssignedStation => platform.Station;
        private Track Track => (Track) platform.Connection;
        /// <summary>
        /// The end whose grid point compares lower becomes west/south. A comparison result of 1 or
        /// more picks EndPoints[1], while 0 or less, ties included, picks EndPoints[0].
        /// </summary>
        public Point WestSouthPoint => Track.EndPoints[0].GridPoint.CompareLexicographically(Track.EndPoints[1].GridPoint) >= 1 ? Track.EndPoints[1] : Track.EndPoints[0];
        public Point EastNorthPoint => Track.OppositePoint(WestSouthPoint);
        public bool WestSouthSinkPresent => WestSouthPoint is SinkEntry;
        public bool EastNorthSinkPresent => EastNorthPoint is SinkEntry;
        /// <summary>
        /// An end can be switched only when it is already a sink or a bare track end.
        /// </summary>
        public bool WestSouthSinkChangeable => WestSouthPoint is SinkEntry || WestSouthPoint is TrackEnd;
        public bool EastNorthSinkChangeable => EastNorthPoint is SinkEntry || EastNorthPoint is TrackEnd;
        /// <summary>
        /// Equal x coordinates mean the track runs vertically; the view then shows the north/south
        /// checkboxes, and the east/west ones otherwise.
        /// </summary>
        public bool ArePointsOnSameColumn => WestSouthPoint.GridPoint.x.Equals(EastNorthPoint.GridPoint.x);

        public PlatformConfigurationPlaceable(Platform platform) : base("Assets/Prefabs/Placeables/Focus Views/Station/Platform Configuration View.prefab", null)
        {
            this.platform = platform;
            // The highlight path covers only the platform's connection node and is placed at once.
            trackPathPlaceable = new TrackPathPlaceable(new List<Node>{platform.Connection.PlatformConnection}, 70, 10f);
            Ctx.Deps.PlaceableController.PlaceCoroutine(trackPathPlaceable);
        }

        public void SetLinkedStation(Station station)
        {
            // The track is read before the platform's station and number change.
            var track = Track;
            // The old entry is keyed by the current number, so it has to be removed before
            // StationNumber is reassigned. A station left with no tracks has its sign disabled.
            platform.Station.Tracks.Remove(PlatformNumber);
            if (platform.Station.Tracks.Count == 0)
            {
                platform.Station.StationSign.SignEnabled = false;
            }
            // The bulldozed event fires while the platform still points at the old station; the
            // built event fires after it points at the new station with its new number.
            Ctx.Deps.EventManager.TriggerPlatformBulldozed(platform);
            platform.Station = station;
            var platformNumber = GetNextPlatformNumber(station);
            platform.StationNumber = platformNumber;
            station.Tracks[platformNumber] = track;
            if (!station.StationSign.SignEnabled)
            {   
                station.StationSign.SignEnabled = true;
            }
            Ctx.Deps.EventManager.TriggerPlatformBuilt(platform);
        }

        private int GetNextPlatformNumber(Station station)
        {
            // Returns the lowest positive number not yet used as a platform key. Keys {1, 2, 4}
            // give 3, keys {1, 2} give 3, keys {5} give 1, and a station with no tracks gives 1.
            var nextPlatformNumber = 1;
            if (station.Tracks.Count > 0)
                for (var i = 1; i <= station.Tracks.Keys.Max() + 1; i++)
                {
                    if (station.Tracks.Keys.Any(key => key == i))
                        continue;
                    nextPlatformNumber = i;
                    break;
                }
            return nextPlatformNumber;
        }

        public bool CanEastNorthSinkBeAdded()
        {
            // True when nothing but this track is attached at that end, which includes an end with
            // no connections, or when the end is already a sink.
            if(EastNorthPoint.Connections.All(connection => connection == Track))
            {
                return true;
            }
            return EastNorthPoint is SinkEntry;
        }

        public bool CanWestSouthSinkBeAdded()
        {
            if(WestSouthPoint.Connections.All(connection => connection == Track))
            {
                return true;
            }
            return WestSouthPoint is SinkEntry;
        }

        public void ToggleEastNorthSink(bool sinkEnabled)
        {
            // Adding a sink here first removes a sink at the opposite end, so the track ends up
            // with a sink only at this end. The call that disables the other end does not recurse,
            // because it takes the remove path.
            if(sinkEnabled)
            {
                if(Track.OppositePoint(EastNorthPoint) is SinkEntry)
                {
                    ToggleWestSouthSink(false);
                }
                AddSink(EastNorthPoint as TrackEnd);
                return;
            }
            // Removal passes the sink entry's board sink together with the platform.
            RemoveSink(EastNorthPoint as SinkEntry);
        }

        public void ToggleWestSouthSink(bool sinkEnabled)
        {
            if(sinkEnabled)
            {
                if(Track.OppositePoint(WestSouthPoint) is SinkEntry)
                {
                    ToggleEastNorthSink(false);
                }
                AddSink(WestSouthPoint as TrackEnd);
                return;
            }
            RemoveSink(WestSouthPoint as SinkEntry);
        }

        private void AddSink(TrackEnd endPoint)
        {
            Ctx.Deps.GameBoard.AddSink(Track, endPoint);
        }

        private void RemoveSink(SinkEntry sinkEntry)
        {
            Ctx.Deps.GameBoard.RemoveSink(sinkEntry.BoardSinkEntry, platform);
        }

        public override void Destroy()
        {
            base.Destroy();
            // The highlight placed by the constructor is removed along with the panel.
            trackPathPlaceable.Destroy();
        }
    }
}
