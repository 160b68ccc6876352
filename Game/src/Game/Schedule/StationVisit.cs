/*
 * Represents one stop in a train or contract schedule: arrival time From, departure time To, the
 * station and an optional platform connection. Assigning Station, Platform or RelativeTimes
 * rebuilds a cached localized destination label, and DestinationText rebuilds it again once the
 * locale-change frame moves on. Shift and AdjustFromTo change a visit in place, while
 * ShiftedCopyForNewTrain and Clone build new visits. SavedStationVisit captures a visit with its
 * station and track held as saved references, and Load resolves them back into a new visit.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Game.Context;
using Game.Railroad;
using Newtonsoft.Json;
using UnityEngine;
using Utils;
using Formatting = Newtonsoft.Json.Formatting;

namespace Game.Schedule
{
    public class StationVisit
    {
        /// <summary>
        /// From is the arrival time and To the departure time; a visit where both are equal counts
        /// as non-stop.
        /// </summary>
        public TimeSpan From, To;

        private bool relativeTimes = false;

        public bool RelativeTimes
        {
            get => relativeTimes;
            set
            {
                relativeTimes = value;
                CacheDestinationText();
            }
        }

        private Station station;

        public Station Station
        {
            get => station;
            set
            {
                station = value;
                CacheDestinationText();
            }
        }

        private IPlatformConnection platform;

        public IPlatformConnection Platform
        {
            get => platform;
            set
            {
                platform = value;
                CacheDestinationText();
            }
        }

        /// <summary>
        /// Equal times mean the train passes without stopping, e.g. From = To = 08:00.
        /// </summary>
        public bool NonStop => From == To;

        public enum ERoutingRole
        {
            Contracted,
            Waypoint,
            Intermediate
        }

        public ERoutingRole? RoutingRole { get; set; }

        public bool Terminus, Departed, Exited;

        public TimeSpan StopDuration => To.Subtract(From);

        public TimeSpan? MinimalDuration { get; set; }

        /// <summary>
        /// Truncates toward zero, so a stop of 4m59s reports 4.
        /// </summary>
        public int StopDurationMinutes => (int) StopDuration.TotalMinutes;

        /// <summary>
        /// Null when no platform connection is set or when the connection has no Platform.
        /// </summary>
        public int? PlatformNumber => Platform?.Platform?.StationNumber;

        /// <summary>
        /// A non-stop visit stays non-stop by moving both times to the new time. Otherwise only
        /// From moves, and To is pushed later when needed so the stop lasts at least
        /// TrainController.DefaultStopDuration; To is never moved earlier.
        /// </summary>
        public void AdjustFromTo(TimeSpan from)
        {
            if (NonStop)
            {
                From = from;
                To = from;
            }
            else
            {
                From = from;
                if (To - From < TrainController.DefaultStopDuration)
                {
                    To = From + TrainController.DefaultStopDuration;
                }
            }
        }

        /// <summary>
        /// Shifts both times by offset and resets Departed and Exited to false. RoutingRole,
        /// MinimalDuration and RelativeTimes are not carried over and keep their defaults.
        /// </summary>
        public StationVisit ShiftedCopyForNewTrain(TimeSpan offset)
        {
            return new StationVisit(From + offset, To + offset, Station, Platform, NonStop, Terminus, false, false);
        }
        
        private StationVisit()
        {
            
        }

        /// <summary>
        /// Station is assigned before Platform, so the cache rebuild triggered by the Platform
        /// setter already sees the station and the platform number.
        /// </summary>
        public StationVisit(TimeSpan from, TimeSpan to, Station station, IPlatformConnection platform, bool terminus)
        {
            From = from;
            To = to;
            Station = station;
            Platform = platform;
            Terminus = terminus;
        }

        /// <summary>
        /// Builds a non-stop visit with From and To both set to at.
        /// </summary>
        public StationVisit(TimeSpan at, Station station, IPlatformConnection platform) :
            this(at, at, station, platform, false)
        {
        }

        private StationVisit(TimeSpan from, TimeSpan to, Station station, IPlatformConnection platform,
            bool nonStop, bool terminus, bool departed, bool exited)
        {
            From = from;
            To = to;
            Station = station;
            Platform = platform;
            Terminus = terminus;
            Departed = departed;
            Exited = exited;
        }

        /// <summary>
        /// Builds a routing-only visit at time zero. Setting RelativeTimes afterwards rebuilds the
        /// label, which then shows only the station name.
        /// </summary>
        public StationVisit(Station station, ERoutingRole routingRole, IPlatformConnection platform = null) :
            this(TimeSpan.Zero, station, platform)
        {
            RelativeTimes = true;
            RoutingRole = routingRole;
        }

        public void ChangeTrackNumber(int newTrackNumber)
        {
            // The number is used as an index into Station.Tracks; it is not matched against
            // platform station numbers.
            Platform = Station.Tracks[newTrackNumber];
        }

        [Serializable]
        public class SavedStationVisit
        {
            private readonly TimeSpan from, to;
            private readonly TimeSpan? minimalDuration;
            private readonly bool relativeTimes;
            private readonly SavedStationReference stationReference;
            private readonly SavedNodeReference track;
            private readonly bool departed;
            /// <summary>
            /// Nullable so that saves lacking this value load as null and take the fallback in
            /// Load.
            /// </summary>
            private readonly bool? exited;
            private readonly bool terminus;
            private readonly ERoutingRole? routingRole;

            // Prevents serialization deserialization cycle.
            [NonSerialized] [IgnoreDataMember] private readonly StationVisit original;

            private SavedStationVisit()
            {
            }

            public SavedStationVisit(StationVisit stationVisit)
            {
                from = stationVisit.From;
                to = stationVisit.To;
                minimalDuration = stationVisit.MinimalDuration;
                relativeTimes = stationVisit.RelativeTimes;
                stationReference = new SavedStationReference(stationVisit.Station);
                // Without a platform no track reference is stored, so Load restores a null
                // Platform.
                if (stationVisit.Platform != null)
                {
                    track = new SavedNodeNameReference(stationVisit.Platform.PlatformConnection);
                }
                departed = stationVisit.Departed;
                exited = stationVisit.Exited;
                terminus = stationVisit.Terminus;
                routingRole = stationVisit.RoutingRole;
                original = stationVisit;
            }

            public StationVisit Load()
            {
                // A saved node that is not an IPlatformConnection loads as a null platform. The
                // initializer sets RelativeTimes after the constructor, so the label is rebuilt
                // with the restored mode.
                var visit =
                    new StationVisit(from, to, stationReference.Load(), track?.GetNode() as IPlatformConnection,
                        terminus)
                    {
                        MinimalDuration = minimalDuration, RelativeTimes = relativeTimes, Departed = departed,
                        RoutingRole = routingRole
                    };
                if (exited != null)
                {
                    visit.Exited = exited.Value;
                }

                if (exited == null)
                {
                    // Fix for a backwards compatibility issue with older, unversioned savecode 
                    visit.Exited = departed;
                }
                return visit;
            }
        }

        /// <summary>
        /// Mutates this visit and returns it for chaining. Arrival and departure move
        /// independently, e.g. 08:00-08:05 shifted by (+2m, +5m) becomes 08:02-08:10.
        /// </summary>
        public StationVisit Shift(TimeSpan arrivalShift, TimeSpan departureShift)
        {
            From += arrivalShift;
            To += departureShift;
            return this;
        }

        /// <summary>
        /// Overlap test with exclusive ends. A visit 08:00-08:05 does not match a query 08:05-08:10
        /// because To &lt;= from. A non-stop visit at 08:00 does match 07:00-09:00. Stations are
        /// compared by reference.
        /// </summary>
        public bool MatchesRangeSearch(Station station, TimeSpan from, TimeSpan to)
        {
            if (To <= @from)
            {
                return false;
            }

            if (to <= From)
            {
                return false;
            }

            return ReferenceEquals(Station, station);
        }

        public override string ToString()
        {
            return $"{Station}[{Platform}]: {From}-{To}";
        }

        public StationVisit Clone()
        {
            // Shallow copy: Station and Platform are shared with the source. RelativeTimes is set
            // last in the initializer, so the copy's label is rebuilt.
            return new StationVisit(From, To, Station, Platform, NonStop, Terminus, Departed, Exited)
                {RoutingRole = RoutingRole, MinimalDuration = MinimalDuration, RelativeTimes = RelativeTimes};
            // Since TimeSpans are immutable, no need to deep copy
        }

        /// <summary>
        /// -1 marks that no label has been built yet, so DestinationText rebuilds unless the locale
        /// frame equals it.
        /// </summary>
        private int cachedDestinationTextFrame = -1;
        private string cachedDestinationText;

        /// <summary>
        /// Rebuilds only when the locale-change frame differs from the frame of the last build.
        /// Returns null if no label could ever be built, for example while Station is null.
        /// </summary>
        public string DestinationText()
        {
            if (Ctx.Deps.LocalizationController.LocaleChangeFrame != cachedDestinationTextFrame)
            {
                CacheDestinationText();
            }
            return cachedDestinationText;
        }

        private void CacheDestinationText()
        {
            // These early returns leave the previous text and frame unchanged. The second check
            // skips the build only when GameControllers exists without a localization controller;
            // when GameControllers is null, the build goes on and uses the fixed "any" fallback.
            if (Station == null) return;
            if (Ctx.Deps.GameControllers != null && Ctx.Deps.GameControllers.LocalizationController == null) return;

            var destination = new StringBuilder(Station.LocalizedName);
            // Relative-time visits show the station name alone. Absolute ones append rich-text
            // markup with a glyph followed by the platform number, or the localized any-platform
            // text.
            if (!RelativeTimes)
            {
                destination = destination.Append("  <font=\"Font Awesome Pro-Solid-900 SDF\"><size=75%>\uE453</size></font>");
                destination = destination.Append(" <font=\"Rajdhani-Medium SDF\">");
                if (PlatformNumber.HasValue)
                {
                    destination.Append(PlatformNumber.Value.GetPlatformNumber());
                }
                else
                {
                    destination.Append(Ctx.Deps.GameControllers != null ? Ctx.Deps.GameControllers.LocalizationController.LsAnyPlatform.GetLocalizedString() : "any");
                }

                destination.Append("</font>");
            }
            cachedDestinationText = destination.ToString();
            // Records the frame so DestinationText skips rebuilding until the locale changes
            // again.
            cachedDestinationTextFrame = Ctx.Deps.LocalizationController.LocaleChangeFrame;
        }
    }
}
