/*
 * Sensor that, on train contact, picks a platform at its assigned station and asks the routing
 * controller for a path from its signal to that platform. TriggerContactAutomation first checks
 * the signals, that the station can be reached from Semaphore through the interlocking, that the
 * train is eligible and that the train's next automated visit is this station. A platform named by
 * the visit wins; otherwise the ordered AdvancedConfiguration list is scanned. List order is
 * priority, and the priority and route-flag methods edit that list. Changing Station or calling
 * ClearConfiguration empties it, and PasteConfig rebuilds it from a saved state.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board.Sensor;
using Game.Context;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Railroad.Sensor
{
    public class ArrivalSensor : AutoSignalSensor, IContactAutomationHandler
    {
        /// <summary>
        /// PasteConfig writes this field directly, so pasting a station does not run the setter's
        /// ClearConfiguration on the list it is about to fill.
        /// </summary>
        private Station station;

        public override int ExecutionOrder => 32;

        public override bool AreSignalsImplicit => false;
        /// <summary>
        /// Only stored here and handed to the saved state; the platform selection in
        /// TriggerContactAutomation does not read it.
        /// </summary>
        private bool usingAdvancedConfig = false;

        /// <summary>
        /// One entry per platform, used only when the station visit names no platform:
        /// ForAnyPlatformStop lets stopping trains be sent there, and ForAnyPlatformPass lets
        /// non-stop trains be sent there.
        /// </summary>
        public class AdvancedArrivalSensorConfig
        {
            public Track Platform;
            public bool ForAnyPlatformStop;
            public bool ForAnyPlatformPass;

            public AdvancedArrivalSensorConfig(bool forAnyPlatformStop, bool forAnyPlatformPass, Track platform)
            {
                Platform = platform;
                ForAnyPlatformStop = forAnyPlatformStop;
                ForAnyPlatformPass = forAnyPlatformPass;
            }
        }

        public Station Station
        {
            get => station;
            // Reassigning the same station is a no-op; any other value, null included, empties
            // AdvancedConfiguration, so entries chosen for the previous station are not kept.
            set
            {
                if (station == value)
                {
                    return;
                }

                station = value;
                ClearConfiguration();
            }
        }

        /// <summary>
        /// Order is priority: TriggerContactAutomation scans from index 0 upward and takes the
        /// first usable entry.
        /// </summary>
        public List<AdvancedArrivalSensorConfig> AdvancedConfiguration = new List<AdvancedArrivalSensorConfig>();

        private BoardArrivalSensor BoardArrivalSensor => (BoardArrivalSensor) BoardNode;


        public ArrivalSensor(Vector2 gridPoint) : base(gridPoint)
        {
        }

        public ArrivalSensor(Vector2 gridPoint, BoardArrivalSensor boardArrivalSensor) : this(gridPoint)
        {
            BoardNode = boardArrivalSensor;
        }

        /// <summary>
        /// Gives false without a signal or station, and true in the editor without routing.
        /// Otherwise it is true if any destination the interlocking reports from Semaphore is a
        /// Track listed among the station's tracks.
        /// </summary>
        public bool IsStationReachable()
        {
            if (Semaphore == null || Station == null)
            {
                return false;
            }

            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                return true;
            }

            var destinations = Ctx.Deps.Interlocking.GetPossibleDestinations(Semaphore, false, true, false);
            foreach (var destination in destinations)
            {
                if (destination is Track track && station.Tracks.ContainsValue(track))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps each possible path's destination to the station track entry holding it and yields
        /// the distinct keys. Destinations outside the station give a default pair with a null
        /// Value and are dropped. The query is lazy and runs when enumerated.
        /// </summary>
        public IEnumerable<int> GetPlatforms()
        {
            if (Semaphore == null)
            {
                return new List<int>();
            }

            return Ctx.Deps.Interlocking.GetPossiblePaths(Semaphore, false, true, false)
                .Select(path => path.Destination)
                .Select(connection =>
                    Station.Tracks.FirstOrDefault(pair => pair.Value.Equals(connection)))
                .Where(pair => pair.Value != null)
                .Select(pair => pair.Key)
                .Distinct();
        }

        /// <summary>
        /// Returns true only when a path was created; every failed check returns false without side
        /// effects here.
        /// </summary>
        public bool TriggerContactAutomation(Train.Train train)
        {
            if (!AreSignalsOk())
            {
                return false;
            }

            if (!IsStationReachable())
            {
                return false;
            }

            if (!IsTrainEligible(train))
            {
                return false;
            }

            var stationVisit = train.NextStationVisitForAutomation();
            if (stationVisit == null || !stationVisit.Station.Equals(Station))
            {
                return false;
            }

            IPlatformConnection targetPlatform = stationVisit.Platform;

            // No platform on the visit: fall back to the configured list, which must then be
            // non-empty.
            if (targetPlatform == null)
            {
                if (AdvancedConfiguration.Count == 0)
                {
                    return false;
                }

                // Station numbers of platform-assigned tracks the interlocking can reach from
                // Semaphore; an entry whose platform is not in here is never chosen.
                var reachablePlatforms = new List<int>();
                Ctx.Deps.Interlocking.GetPossibleDestinations(Semaphore, false, true, false).ForEach(connection =>
                {
                    if (connection is Track track && track.IsAssignedAsPlatform)
                    {
                        reachablePlatforms.Add(track.Platform.StationNumber);
                    }
                });

                // Non-stop visits use the pass flags, other visits the stop flags; both branches
                // otherwise follow the same steps.
                if (stationVisit.NonStop)
                {
                    for (var i = 0; i < AdvancedConfiguration.Count; i++)
                    {
                        
                        // First choice: the highest-priority flagged entry whose platform is free,
                        // active and reachable.
                        if (AdvancedConfiguration[i].ForAnyPlatformPass)
                        {
                            if (AdvancedConfiguration[i].Platform?.AllocationState == Node.State.Free &&
                                AdvancedConfiguration[i].Platform.Active && reachablePlatforms.Contains(AdvancedConfiguration[i].Platform.Platform.StationNumber))
                            {
                                targetPlatform = AdvancedConfiguration[i].Platform;
                                break;
                            }
                        }

                        // Runs only if no earlier iteration broke out, after the last entry's own
                        // check. It then takes the first flagged, reachable entry even if that
                        // platform is occupied or inactive. Example: [A pass, occupied, reachable;
                        // B no pass] gives A here.
                        if (i == AdvancedConfiguration.Count - 1)
                        {
                            targetPlatform = AdvancedConfiguration
                                .FirstOrDefault(platformConfig => platformConfig.ForAnyPlatformPass &&
                                  reachablePlatforms.Contains(platformConfig.Platform.Platform.StationNumber))?.Platform;
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < AdvancedConfiguration.Count; i++)
                    {
                        if (AdvancedConfiguration[i].ForAnyPlatformStop)
                        {
                            if (AdvancedConfiguration[i].Platform?.AllocationState == Node.State.Free &&
                                AdvancedConfiguration[i].Platform.Active && reachablePlatforms.Contains(AdvancedConfiguration[i].Platform.Platform.StationNumber))
                            {
                                targetPlatform = AdvancedConfiguration[i].Platform;
                                break;
                            }
                        }

                        // Same fallback for stopping trains: with nothing free and active, the
                        // first stop-flagged reachable platform is taken regardless of its state.
                        if (i == AdvancedConfiguration.Count - 1)
                        {
                            targetPlatform = AdvancedConfiguration
                                .FirstOrDefault(platformConfig => platformConfig.ForAnyPlatformStop &&
                                   reachablePlatforms.Contains(platformConfig.Platform.Platform.StationNumber))?.Platform;
                        }
                    }
                }

                if (targetPlatform == null)
                {
                    return false;
                }
            }

            // The visit's platform or the chosen entry's platform is routed to through its
            // PlatformConnection; a null path means routing failed.
            var path = Ctx.Deps.RoutingController.CreatePath(Semaphore, targetPlatform.PlatformConnection, false, false);
            if (path == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stop-flagged platforms in priority order; an entry with both flags false is still in the
        /// list but does not appear here.
        /// </summary>
        public List<IPlatformConnection> GetAnyStopPlatforms()
        {
            if (AdvancedConfiguration.Count == 0)
            {
                return new List<IPlatformConnection>();
            }

            return AdvancedConfiguration
                .Where(arrivalSensorConfig => arrivalSensorConfig.ForAnyPlatformStop)
                .Select(arrivalSensorConfig => arrivalSensorConfig.Platform)
                .Cast<IPlatformConnection>()
                .ToList();
        }

        /// <summary>
        /// Pass-flagged platforms in priority order, built the same way as GetAnyStopPlatforms.
        /// </summary>
        public List<IPlatformConnection> GetAnyPassPlatforms()
        {
            if (AdvancedConfiguration.Count == 0)
            {
                return new List<IPlatformConnection>();
            }

            return AdvancedConfiguration
                .Where(arrivalSensorConfig => arrivalSensorConfig.ForAnyPlatformPass)
                .Select(arrivalSensorConfig => arrivalSensorConfig.Platform)
                .Cast<IPlatformConnection>()
                .ToList();
        }

        public override string GetNamePrefix() => "Arrival sensor";

        public override ISavedNodeState GetSavedState()
        {
            return new SavedArrivalSensorState(this, usingAdvancedConfig);
        }

        /// <summary>
        /// Saves only what the network needs to rebuild the node; station and platform settings
        /// travel in SavedArrivalSensorState.
        /// </summary>
        [System.Serializable]
        public new class SavedRailNetworkData : AutoSignalSensor.SavedRailNetworkData<ArrivalSensor>
        {
            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(ArrivalSensor arrivalSensor) : base(arrivalSensor)
            {
            }

            /// <summary>
            /// Rebuilt without a board node; station and platforms are empty until a saved state is
            /// applied.
            /// </summary>
            public override Node Create() => new ArrivalSensor(gridPoint);
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        /// <summary>
        /// Editor mode skips the reachability check, as IsStationReachable does, so a sensor with
        /// signals and a station counts as valid there.
        /// </summary>
        public override bool IsConfigurationValid()
        {
            if (!AreSignalsOk() || this.Station == null)
            {
                return false;
            }

            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                return true;
            }

            if (AdvancedConfiguration == null)
            {
                return false;
            }

            return IsStationReachable();
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedArrivalSensorState;
        }

        public override void PasteConfig(ISavedNodeState savedState)
        {
            if (!IsConfigTransferable(savedState))
            {
                return;
            }

            base.PasteConfig(savedState);
            var savedArrivalSensorState = savedState as SavedArrivalSensorState;
            // With no station name the base config is pasted but the current station and platform
            // list are left untouched.
            if (savedArrivalSensorState == null || string.IsNullOrEmpty(savedArrivalSensorState.StationName))
            {
                return;
            }

            // If no station has this name the field becomes null, and the list stays empty because
            // the entries below are loaded against the station.
            station = Ctx.Deps.StationRepository.GetStationByName(savedArrivalSensorState.StationName);
            usingAdvancedConfig = savedArrivalSensorState.UsingAdvancedConfig;
            AdvancedConfiguration = new List<AdvancedArrivalSensorConfig>();
            if (station != null)
            {
                // Each saved entry is resolved against the new station; entries that give null are
                // dropped, and the rest keep their saved order, which is their priority.
                savedArrivalSensorState.SavedSensorConfiguration
                    .Select(saved => saved.Load(station))
                    .Where(Utils.ObjectUtils.NotNull)
                    .ForEach(loaded => { AdvancedConfiguration.Add(loaded); });
            }

            // Revalidation and the paste notification come after the station and list are fully
            // replaced.
            CheckConfiguration();
            OnConfigurationPasted();
        }


        [System.Obsolete("old ui")]
        public void SetUsingAdvancedConfiguration(bool enabled)
        {
            // Toggling the mode always discards the current platform entries.
            usingAdvancedConfig = enabled;
            ClearConfiguration();
        }

        public override void ClearConfiguration()
        {
            AdvancedConfiguration.Clear();
            CheckConfiguration();
        }

        public void ChangePlatformPriority(IPlatformConnection platform, int direction)
        {
            // Entries are matched with ==; if none matches, null is passed on and the overload
            // below leaves the list unchanged.
            var platformConfigurationItem = AdvancedConfiguration.FirstOrDefault(config => config.Platform == platform);
            ChangePlatformPriority(platformConfigurationItem, direction);
        }

        public void ChangePlatformPriority(AdvancedArrivalSensorConfig platformConfigurationItem, int direction)
        {
            if (AdvancedConfiguration.Count <= 1)
            {
                // already at top / bottom
                return;
            }

            // If the item is not in the list the index is -1, and nothing is moved.
            var currentPlatformPriority = AdvancedConfiguration.IndexOf(platformConfigurationItem);
            if (currentPlatformPriority < 0)
            {
                return;
            }

            // -1 moves the entry one place toward index 0 (tried earlier), 1 one place toward the
            // end; other values do nothing. Example: [A,B,C], C with -1 becomes [A,C,B].
            switch (direction)
            {
                case -1:
                    if (currentPlatformPriority == 0)
                    {
                        return;
                    }

                    AdvancedConfiguration.Remove(platformConfigurationItem);
                    AdvancedConfiguration.Insert(currentPlatformPriority - 1, platformConfigurationItem);
                    break;
                case 1:
                    // Moving the last entry down is ignored, like moving the first entry up.
                    if (currentPlatformPriority != AdvancedConfiguration.Count - 1)
                    {
                        AdvancedConfiguration.Remove(platformConfigurationItem);
                        AdvancedConfiguration.Insert(currentPlatformPriority + 1, platformConfigurationItem);
                    }

                    break;
            }
        }

        [System.Obsolete("Used in old UI, to be removed")]
        public void SetDefaultPlatform(int defaultPlatform)
        {
            AdvancedConfiguration.Clear();
            // 0 means no default platform, so the list is left empty.
            if (defaultPlatform == 0)
            {
                return;
            }
            // The single entry is flagged for both stopping and passing trains, so any visit
            // without a platform can use it.
            AdvancedConfiguration.Add(new AdvancedArrivalSensorConfig(true, true, Station.Tracks[defaultPlatform]));
        }
        public void SetDefaultPlatform(IPlatformConnection platformConnection)
        {
            AdvancedConfiguration.Clear();
            if (platformConnection != null)
            {
                // The cast requires a Track; as above, the lone entry serves stopping and passing
                // trains.
                AdvancedConfiguration.Add(new AdvancedArrivalSensorConfig(true, true, (Track) platformConnection));
            }
        }

        [System.Obsolete("Used in old UI, to be removed")]
        public void SetPlatformRouteAny(AdvancedArrivalSensorConfig platformConfigurationItem, bool routeAny)
        {
            var currentPlatformDirectionPriority = AdvancedConfiguration.IndexOf(platformConfigurationItem);
            // The item must already be in the list; IndexOf would otherwise give -1 for the
            // indexer.
            AdvancedConfiguration[currentPlatformDirectionPriority].ForAnyPlatformStop = routeAny;
        }

        /// <summary>
        /// Toggles the stop flag. An unknown platform is appended with both flags false, so it has
        /// the lowest priority and the first toggle sets its stop flag to true.
        /// </summary>
        public void SetPlatformRouteAny(IPlatformConnection platformConnection)
        {
            var config = AdvancedConfiguration.FirstOrDefault(config => config.Platform == platformConnection);
            if (config == null)
            {
                config = new AdvancedArrivalSensorConfig(false, false, (Track) platformConnection);
                AdvancedConfiguration.Add(config);
            }
            
            // Turning the flag off leaves the entry in the list, keeping its priority.
            config.ForAnyPlatformStop = !config.ForAnyPlatformStop;
        }

        [System.Obsolete("Used in old UI, to be removed")]
        public void SetPlatformRoutePassing(AdvancedArrivalSensorConfig platformConfigurationItem, bool routePassing)
        {
            var currentPlatformPriority = AdvancedConfiguration.IndexOf(platformConfigurationItem);
            AdvancedConfiguration[currentPlatformPriority].ForAnyPlatformPass = routePassing;
        }
        
        /// <summary>
        /// Pass-flag counterpart of SetPlatformRouteAny: appends an unflagged entry if needed, then
        /// toggles the pass flag.
        /// </summary>
        public void SetPlatformRoutePassing(IPlatformConnection platformConnection)
        {
            var config = AdvancedConfiguration.FirstOrDefault(config => config.Platform == platformConnection);
            if (config == null)
            {
                config = new AdvancedArrivalSensorConfig(false, false, (Track) platformConnection);
                AdvancedConfiguration.Add(config);
            }
            
            config.ForAnyPlatformPass = !config.ForAnyPlatformPass;
        }

        /// <summary>
        /// Returns the list index as the priority. A platform without an entry also yields 0, the
        /// same value as the top entry.
        /// </summary>
        public int GetPriority(IPlatformConnection platform)
        {
            var config = AdvancedConfiguration.FirstOrDefault(config => config.Platform == platform);
            if (config != null)
            {
                return AdvancedConfiguration.IndexOf(config);
            }

            return 0;
        }
    }
}
