/*
 * A serializable snapshot of an arrival sensor's setup: station by name, the advanced-mode flag,
 * and per-platform routing rules keyed by platform number. Load looks up the station by name in
 * the station repository and rebuilds the rules against that station's tracks, dropping rules
 * whose platform is missing. The obsolete DefaultPlatform field is still read when no rule list
 * was stored and advanced mode is off. In that case it yields one rule for that platform that
 * routes both stopping and passing trains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Utils;

namespace Game.Railroad.Sensor {
    [System.Serializable]
    public class SavedArrivalSensorState : SavedAutoSignalSensorState {
        public readonly string StationName;
        [System.Obsolete]
        public readonly Int32 DefaultPlatform;
        public readonly Boolean UsingAdvancedConfig;
        public readonly List<SavedAdvancedArrivalSensorConfig> SavedSensorConfiguration;

        public class SavedAdvancedArrivalSensorConfig {
            public Boolean RouteAnyTrains;
            public Boolean RoutePassTroughTrains;
            public Int32 PlatformNumber;

            SavedAdvancedArrivalSensorConfig() { }

            public SavedAdvancedArrivalSensorConfig(ArrivalSensor.AdvancedArrivalSensorConfig advancedArrivalSensorConfig) {
                RouteAnyTrains = advancedArrivalSensorConfig.ForAnyPlatformStop;
                RoutePassTroughTrains = advancedArrivalSensorConfig.ForAnyPlatformPass;
                // A rule without a platform is saved with Int32.MinValue, a key Load will not find
                // among the station's tracks unless a track uses it.
                PlatformNumber = advancedArrivalSensorConfig.Platform.Platform?.StationNumber ?? Int32.MinValue;
            }

            public ArrivalSensor.AdvancedArrivalSensorConfig Load(Station arrivalSensorStation) {
                // A null result marks a platform the station no longer has; the caller filters
                // nulls out.
                if(!arrivalSensorStation.Tracks.ContainsKey(PlatformNumber)) {
                    return null;
                }

                return new ArrivalSensor.AdvancedArrivalSensorConfig(RouteAnyTrains, RoutePassTroughTrains,
                                                                     arrivalSensorStation.Tracks[PlatformNumber]);
            }
        }

        SavedArrivalSensorState() { }

        public SavedArrivalSensorState(ArrivalSensor arrivalSensor, bool usingAdvancedConfig) : base(arrivalSensor) {
            // Without a station, StationName stays null and Load applies only the base state.
            if(arrivalSensor.Station != null) {
                StationName = arrivalSensor.Station.Name;
            }

            UsingAdvancedConfig = usingAdvancedConfig;
            SavedSensorConfiguration = new List<SavedAdvancedArrivalSensorConfig>();
            arrivalSensor.AdvancedConfiguration.ForEach(
                config => { SavedSensorConfiguration.Add(new SavedAdvancedArrivalSensorConfig(config)); });
        }

        public override void Load(Node toNode, INodeRepository nodeRepository) {
            base.Load(toNode, nodeRepository);

            var arrivalSensor = toNode as ArrivalSensor;
            // Anything other than an arrival sensor, or a state without a station name, leaves the
            // sensor as the base load left it.
            if(arrivalSensor == null || StationName == null) {
                return;
            }

            arrivalSensor.Station = Ctx.Deps.StationRepository.GetStationByName(StationName);
            arrivalSensor.SetUsingAdvancedConfiguration(UsingAdvancedConfig);

            // Applies when no rule list was stored and advanced mode is off. Example:
            // DefaultPlatform 2, with a station that has track 2, yields one rule (true, true,
            // track 2). A value of 0, or a missing track, yields an empty list.
            if(SavedSensorConfiguration == null && !UsingAdvancedConfig) {
                arrivalSensor.AdvancedConfiguration = new List<ArrivalSensor.AdvancedArrivalSensorConfig>();
                if(DefaultPlatform != 0 && arrivalSensor.Station != null &&
                   arrivalSensor.Station.Tracks.ContainsKey(DefaultPlatform)) {
                    arrivalSensor.AdvancedConfiguration.Add(new ArrivalSensor.AdvancedArrivalSensorConfig(true, true,
                                                                arrivalSensor.Station.Tracks[DefaultPlatform]));
                }

                return;
            }

            // The list is replaced even when nothing loads, so no earlier rules survive. An
            // unresolved station also leaves it empty.
            arrivalSensor.AdvancedConfiguration = new List<ArrivalSensor.AdvancedArrivalSensorConfig>();
            if(SavedSensorConfiguration != null && SavedSensorConfiguration.Any() &&
               arrivalSensor.Station != null) {
                var loadedConfigurations = SavedSensorConfiguration
                           .Select(saved => saved.Load(arrivalSensor.Station))
                           .Where(ObjectUtils.NotNull);
                loadedConfigurations
                   .ForEach(loaded => arrivalSensor.AdvancedConfiguration.Add(loaded));
            }
        }
    }
}
