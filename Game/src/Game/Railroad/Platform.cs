/*
 * Model for a zero-length platform accessory that ties a track to one numbered slot of a station.
 * It forwards train contact, arrival and departure to the accessory it belongs to. Setting Station
 * re-runs the configuration check, which passes once a station is assigned. Saving keeps the
 * station reference and slot number, and on load the second linking pass reattaches the platform's
 * track to that slot and copies the track's activity. Bulldozing removes the slot, any sink on the
 * track and the track's accessories, and raises a platform-bulldozed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Railroad
{
    public class Platform : TrackAccessory
    {
        public Station Station
        {
            get => station;
            set
            {
                station = value;
                CheckConfiguration();
            }
        }
        private Station station;

        public int StationNumber
        {
            get => stationNumber;
            set
            {
                stationNumber = value;
                if(BoardNode != null)
                    BoardNode.Refresh();
            }
        }
            
        private int stationNumber;

        public override float Length => 0f;
        
        /// <summary>
        /// The largest possible value, so this accessory sorts after every accessory with a smaller
        /// ExecutionOrder.
        /// </summary>
        public override int ExecutionOrder => int.MaxValue;


        public override string GetNamePrefix()
        {
            return "Platform";
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedPlatformState(this);
        }
        
        /// <summary>
        /// Looks up this platform's slot in the station's track table, so Station must be set
        /// first.
        /// </summary>
        public IPlatformConnection Connection => Station.Tracks[StationNumber];

        /// <summary>
        /// The board platform is optional; the load path creates the platform without one.
        /// </summary>
        public Platform(Vector2 gridPoint, [CanBeNull] BoardPlatform boardPlatform = null) : base(gridPoint)
        {
            BoardNode = boardPlatform;
        }

        public void TrainEnteredPlatform(Train.Train train)
        {
            BelongsTo?.TriggerContactAutomation(train);
        }
        
        public void TrainArrived(Train.Train train)
        {
            BelongsTo?.TriggerArrivalAutomation(train);
        }

        public void TrainDeparted(Train.Train train)
        {
            BelongsTo?.TriggerDepartureAutomation(train);
        }

        public override void ClearConfiguration()
        {
            throw new ArgumentException("This should not be called, no configuration to clear");
        }

        protected override void UpdateConfiguration()
        {
        }

        public override bool IsConfigurationValid()
        {
            return Station != null;
        }

        [Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<Platform>
        {
            private SavedStationReference station;
            private int stationNumber;
#pragma warning disable 0612, 0618
            private SavedRailNetworkData()
            {
            }
#pragma warning restore 0612, 0618

            public SavedRailNetworkData(Platform platform) : base(platform)
            {
                station = new SavedStationReference(platform.Station);
                stationNumber = platform.StationNumber;
            }

            public override Node Create()
            {
                return new Platform(gridPoint);
            }

            /// <summary>
            /// Runs after the first linking pass, so BelongsTo and its connection are available.
            /// The station's entry for the saved number is pointed at this platform's track, and
            /// the platform takes the track's Active flag.
            /// </summary>
            public override void LinkPass2(Platform point)
            {
                base.LinkPass2(point);
                var track = point.BelongsTo.Connection as Track;
                
                point.Station = station.Load();
                point.StationNumber = stationNumber;
                point.Station.Tracks[stationNumber] = track;

                point.Active = track.Active;
            }
        }
        
        /// <summary>
        /// The base bulldoze runs first. Then the station slot, the sink, the bulldozed event and
        /// the track accessories are handled in that order. SingleOrDefault allows at most one sink
        /// entry on the track.
        /// </summary>
        public override void OnBulldozedIrreversibly()
        {
            base.OnBulldozedIrreversibly();

            var trackConnection = (Track)Connection;
            
            Station.Tracks.Remove(StationNumber);
            var sink = trackConnection.EndPoints.OfType<SinkEntry>().SingleOrDefault();
            if(sink != null)
                Context.Ctx.Deps.GameBoard.RemoveSink(sink.BoardSinkEntry, this);
            Context.Ctx.Deps.EventManager.TriggerPlatformBulldozed(this);
            Context.Ctx.Deps.GameBoard.RemoveTrackAccessories(trackConnection);
        }
    }
}
