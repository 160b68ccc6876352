/*
 * Holds a routing sensor's per-station route tables and picks the route for a train that reaches
 * it. A base configuration maps stations to outgoing connections and adds a fallback route for
 * unlisted stations and one for trains with no next visit. Per-train-type override configurations
 * mirror that shape, and changes made without a train type are written to the base and to every
 * override alike. ContinueAutomation reads the override for the train's type once
 * AdvancedRoutingSensor research is done, otherwise the base. Nearly every mutator ends in
 * CheckConfiguration, and IsConfigurationValid checks that every configured destination is
 * reachable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Building.RoutingSensor
{
    using AutoBlock = Game.Railroad.AutoBlock;

    public class RoutingSensor : AutoSignalSensor, IContactAutomationHandler
    {
        /// <summary>
        /// One routing setup: RoutingTable picks a connection by the train's next station,
        /// OthersRoute serves next stations missing from the table, and FinishedScheduleRoute
        /// serves trains with no next station visit.
        /// </summary>
        public class AdvancedRoutingSensorConfig
        {
            public Dictionary<Station, Connection> RoutingTable;
            public Connection FinishedScheduleRoute;
            public Connection OthersRoute;
            public AdvancedRoutingSensorConfig(Dictionary<Station, Connection> routingTable, Connection finishedScheduleRoute, Connection othersRoute)
            {
                RoutingTable = routingTable;
                FinishedScheduleRoute = finishedScheduleRoute;
                OthersRoute = othersRoute;
                new List<int>().ToDictionary(i => i);
            }
            
            /// <summary>
            /// Sets the entry whether or not the station is already a key, so repeated calls keep
            /// one entry per station with the last connection given.
            /// </summary>
            public void AddOrReplaceRoute(Station station, Connection connection)
            {
                if (RoutingTable.ContainsKey(station))
                    RoutingTable[station] = connection;
                else
                    RoutingTable.Add(station, connection);
            }
        }
        
        /// <summary>
        /// Null after the gridPoint-only constructor until ClearConfiguration or PasteConfig
        /// assigns it; ConfiguredDestinations guards against that.
        /// </summary>
        public AdvancedRoutingSensorConfig BaseConfiguration;
        /// <summary>
        /// ClearConfiguration fills this with one entry per TrainType value, so the unchecked
        /// indexer lookups elsewhere rely on it having run first.
        /// </summary>
        public Dictionary<TrainType, AdvancedRoutingSensorConfig> OverrideConfiguration = new Dictionary<TrainType, AdvancedRoutingSensorConfig>();
        
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        public bool Locked;

        public override int ExecutionOrder => 64;
        protected virtual bool ReverseIfNeeded => false;

        /// <summary>
        /// True only when the connection this sensor belongs to is an AutoBlock.
        /// </summary>
        public override bool AreSignalsImplicit => BelongsTo?.Connection != null && BelongsTo.Connection is AutoBlock;

        public RoutingSensor(Vector2 gridPoint)
            : base(gridPoint)
        {
        }

        /// <summary>
        /// Unlike the gridPoint-only constructor, this one builds empty base and override
        /// configurations right away.
        /// </summary>
        public RoutingSensor(Vector2 gridPoint, Board.Sensor.BoardAutoSignalSensor boardAutoSignalSensor)
            : base(gridPoint)
        {
            BoardNode = boardAutoSignalSensor;
            ClearConfiguration();
        }

        public void NewRouteSelected()
        {
            CheckConfiguration();
        }

        public override string GetNamePrefix()
        {
            return "Routing sensor";
        }
        
        /// <summary>
        /// With a train type given, only that type's override table is checked and the base table
        /// is ignored.
        /// </summary>
        public bool ContainsStation(Station station, TrainType? overrideType = null)
        {
            if (overrideType == null)
            {
                return BaseConfiguration.RoutingTable.ContainsKey(station);
            }
            else
            {
                return OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station);
            }
        }

        /// <summary>
        /// Without a train type, the station is removed from the base and from every override
        /// table, which also drops per-type overrides for it; with a type, only that override loses
        /// it.
        /// </summary>
        public void RemoveRoute(Station selectedStation, TrainType? overrideType = null)
        {
            if (selectedStation == null)
            {
                return;
            }

            if (overrideType == null)
            {
                BaseConfiguration.RoutingTable.Remove(selectedStation);
                OverrideConfiguration.Values.ForEach(trainTypeConfig =>
                {
                    trainTypeConfig.RoutingTable.Remove(selectedStation);
                });
            }
            else
            {
                OverrideConfiguration[(TrainType)overrideType].RoutingTable.Remove(selectedStation);
            }

            CheckConfiguration();
        }

        /// <summary>
        /// Collects the matching stations into a list before removing them, because RemoveRoute
        /// edits the dictionary being filtered. Each removal without a train type goes through the
        /// base path, so overrides lose those stations too, even if they pointed elsewhere.
        /// </summary>
        public void RemoveRoute(Connection connection, TrainType? overrideType = null)
        {
            if (overrideType == null)
            {
                foreach (Station station in BaseConfiguration.RoutingTable
                             .Where(pair => pair.Value == connection)
                             .Select(pair => pair.Key).ToList())
                {
                    RemoveRoute(station);
                }
            }
            else
            {
                foreach (Station station in OverrideConfiguration[(TrainType)overrideType].RoutingTable
                             .Where(pair => pair.Value == connection)
                             .Select(pair => pair.Key).ToList())
                {
                    RemoveRoute(station, overrideType);
                }
            }
        }
        
        /// <summary>
        /// Returns null both for an unknown station and for a station whose stored connection is
        /// null.
        /// </summary>
        public Connection GetRoute(Station station, TrainType? overrideType = null)
        {
            if (overrideType == null)
            {
                if (!BaseConfiguration.RoutingTable.ContainsKey(station))
                    return null;
                
                return BaseConfiguration.RoutingTable[station];
            }
            else
            {
                if (!OverrideConfiguration[(TrainType)overrideType].RoutingTable.ContainsKey(station))
                    return null;
                
                return OverrideConfiguration[(TrainType)overrideType].RoutingTable[station];
            }
        }

        /// <summary>
        /// Does nothing unless oldStation is given; with a null newStation it only removes the old
        /// entry. The new entry takes the old one's train-type scope, base-and-all-overrides or a
        /// single override.
        /// </summary>
        public void UpdateStation(Station oldStation, Station newStation, Connection connection, TrainType? overrideType = null)
        {
            if (oldStation == null)
            {
                return;
            }
            
            RemoveRoute(oldStation, overrideType);
            
            if (newStation == null)
            {
                return;
            }

            UpdateRoute(newStation, connection, overrideType);
            
            CheckConfiguration();
        }

        /// <summary>
        /// Without a train type, the route is written to the base and over every override,
        /// replacing any per-type value for that station.
        /// </summary>
        public void UpdateRoute(Station station, Connection connection, TrainType? overrideType = null)
        {
            if (station == null)
            {
                return;
            }
            
            if (overrideType == null)
            {
                BaseConfiguration.AddOrReplaceRoute(station, connection);
                OverrideConfiguration.Values.ForEach(trainTypeConfig =>
                {
                    trainTypeConfig.AddOrReplaceRoute(station, connection);
                });
            }
            else
            {
                OverrideConfiguration[(TrainType)overrideType].AddOrReplaceRoute(station, connection);
            }
            
            CheckConfiguration();
        }

        /// <summary>
        /// Same scope rule as UpdateRoute: no train type sets the fallback route on the base and on
        /// every override.
        /// </summary>
        public void UpdateOtherRoute(Connection connection, TrainType? overrideType = null)
        {
            if (overrideType == null)
            {
                BaseConfiguration.OthersRoute = connection;
                OverrideConfiguration.Values.ForEach(trainTypeConfig =>
                {
                    trainTypeConfig.OthersRoute = connection;
                });
            }
            else
            {
                OverrideConfiguration[(TrainType)overrideType].OthersRoute = connection;
            }
            
            CheckConfiguration();
        }

        /// <summary>
        /// Same scope rule as UpdateRoute, for the route used when a train has no next station
        /// visit.
        /// </summary>
        public void UpdateFinishedScheduleRoute(Connection connection, TrainType? overrideType = null)
        {
            if (overrideType == null)
            {
                BaseConfiguration.FinishedScheduleRoute = connection;
                OverrideConfiguration.Values.ForEach(trainTypeConfig =>
                {
                    trainTypeConfig.FinishedScheduleRoute = connection;
                });
            }
            else
            {
                OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute = connection;
            }

            CheckConfiguration();
        }

        /// <summary>
        /// Brings one override entry back in line with the base. If the override has the station,
        /// it takes the base value, or is removed when the base lacks the station. If the override
        /// lacks it, the base value is added, which expects the base to hold the station, since the
        /// indexer throws otherwise.
        /// </summary>
        public void UndoRouteOverride(Station station, TrainType overrideType)
        {
            Dictionary<Station, Connection> changedOverrideStations = OverrideConfiguration[overrideType].RoutingTable;

            if (changedOverrideStations.ContainsKey(station))
            {
                if (BaseConfiguration.RoutingTable.ContainsKey(station))
                {
                    changedOverrideStations[station] = BaseConfiguration.RoutingTable[station];
                }
                else
                {
                    changedOverrideStations.Remove(station);
                }
            }
            else
            {
                changedOverrideStations.Add(station, BaseConfiguration.RoutingTable[station]);
            }
        }
        
        public void UndoOthersToRouteOverride(TrainType overrideType)
        {
            OverrideConfiguration[overrideType].OthersRoute = BaseConfiguration.OthersRoute;
        }
        
        public void UndoFinishedScheduleRouteOverride(TrainType overrideType)
        {
            OverrideConfiguration[overrideType].FinishedScheduleRoute = BaseConfiguration.FinishedScheduleRoute;
        }

        /// <summary>
        /// Replaces every configuration with empty ones, one override per TrainType value, so every
        /// later OverrideConfiguration[type] lookup finds an entry.
        /// </summary>
        public override void ClearConfiguration()
        {
            BaseConfiguration = new AdvancedRoutingSensorConfig(new Dictionary<Station, Connection>(), null, null);
            OverrideConfiguration.Clear();
            foreach (TrainType type in Enum.GetValues(typeof(TrainType)))
            {
                OverrideConfiguration.Add(type, 
                    new AdvancedRoutingSensorConfig(new Dictionary<Station, Connection>(), null, null));
            }
            
            CheckConfiguration();
        }

        /// <summary>
        /// Builds new dictionaries without null-valued entries and assigns them, so anything still
        /// holding the old dictionary objects keeps seeing the nulls.
        /// </summary>
        public void RemoveIncompleteRoutes()
        {
            BaseConfiguration.RoutingTable = BaseConfiguration.RoutingTable
                .Where(route => route.Value != null)
                .ToDictionary(
                    route => route.Key,
                    route => route.Value
                );
            
            foreach (var trainTypeOverrideConfig in OverrideConfiguration.Values)
            {
                trainTypeOverrideConfig.RoutingTable = trainTypeOverrideConfig.RoutingTable
                    .Where(route => route.Value != null)
                    .ToDictionary(
                        route => route.Key,
                        route => route.Value
                    );
            }
        }

        /// <summary>
        /// With no train type, reports whether any type's override differs. For one type, a station
        /// in only one of the two tables counts as overridden, one in neither does not, and one in
        /// both counts when the two connections compare unequal with !=.
        /// </summary>
        public bool IsRouteOverridden(Station station, TrainType? overrideType)
        {
            if (overrideType == null)
            {
                return OverrideConfiguration.Any(trainTypeOverrideConfig =>
                        IsRouteOverridden(station, trainTypeOverrideConfig.Key)
                );
            }
            
            if (!BaseConfiguration.RoutingTable.ContainsKey(station) 
                && OverrideConfiguration[(TrainType) overrideType].RoutingTable.ContainsKey(station))
            {
                return true;
            }

            if (BaseConfiguration.RoutingTable.ContainsKey(station) 
                && !OverrideConfiguration[(TrainType) overrideType].RoutingTable.ContainsKey(station))
            {
                return true;
            }
            
            if (!BaseConfiguration.RoutingTable.ContainsKey(station) 
                && !OverrideConfiguration[(TrainType) overrideType].RoutingTable.ContainsKey(station))
            {
                return false;
            }

            if (OverrideConfiguration[(TrainType) overrideType].RoutingTable[station] 
                != BaseConfiguration.RoutingTable[station])
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same comparison as IsRouteOverridden, applied to OthersRoute: a base route and a null
        /// override differ, two nulls match, and two non-null routes differ when != says so.
        /// </summary>
        public bool IsOthersToRouteOverridden(TrainType? overrideType)
        {
            if (overrideType == null)
            {
                return OverrideConfiguration.Any(trainTypeOverrideConfig =>
                    IsOthersToRouteOverridden(trainTypeOverrideConfig.Key)
                );
            }

            if (BaseConfiguration.OthersRoute != null && 
                OverrideConfiguration[(TrainType)overrideType].OthersRoute == null)
            {
                return true;
            }
            
            if (BaseConfiguration.OthersRoute == null && 
                OverrideConfiguration[(TrainType)overrideType].OthersRoute != null)
            {
                return true;
            }

            if (BaseConfiguration.OthersRoute == null && 
                OverrideConfiguration[(TrainType)overrideType].OthersRoute == null)
            {
                return false;
            }

            if (OverrideConfiguration[(TrainType)overrideType].OthersRoute != BaseConfiguration.OthersRoute)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same comparison as IsOthersToRouteOverridden, applied to FinishedScheduleRoute.
        /// </summary>
        public bool IsFinishedScheduleRouteOverridden(TrainType? overrideType)
        {
            if (overrideType == null)
            {
                return OverrideConfiguration.Any(trainTypeOverrideConfig =>
                    IsFinishedScheduleRouteOverridden(trainTypeOverrideConfig.Key)
                );
            }
            
            if (BaseConfiguration.FinishedScheduleRoute != null && 
                OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute == null)
            {
                return true;
            }
            
            if (BaseConfiguration.FinishedScheduleRoute == null && 
                OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute != null)
            {
                return true;
            }
            
            if (BaseConfiguration.FinishedScheduleRoute == null && 
                OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute == null)
            {
                return false;
            }

            if (OverrideConfiguration[(TrainType)overrideType].FinishedScheduleRoute != BaseConfiguration.FinishedScheduleRoute)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects the train when the signals are not in order or the train is not eligible, then
        /// routes it by its next station visit.
        /// </summary>
        public virtual bool TriggerContactAutomation(Train.Train train)
        {
            if (!AreSignalsOk())
            {
                return false;
            }

            if (!IsTrainEligible(train))
            {
                return false;
            }

            return ContinueAutomation(train, train.NextStationVisitForAutomation());
        }

        /// <summary>
        /// The config choice is global: before the research is done, every train type uses the base
        /// even when overrides are set.
        /// </summary>
        public bool ContinueAutomation(Train.Train train, Schedule.StationVisit nextStationVisit)
        {
            AdvancedRoutingSensorConfig config = Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor) 
                ? OverrideConfiguration[train.TrainType] 
                : BaseConfiguration;
            
            // Stays null when no rule applies or when no path could be made from the chosen
            // connection, and the method then returns false.
            Semaphore destination = null;

            // A next station found in the table wins; only a station missing from the table falls
            // back to OthersRoute. A station mapped to a null connection reaches
            // CreatePathFromOneOfSemaphores with null and does not fall back.
            if (nextStationVisit != null)
            {
                if (config.RoutingTable.ContainsKey(nextStationVisit.Station))
                {
                    destination = CreatePathFromOneOfSemaphores(config.RoutingTable[nextStationVisit.Station]);
                }
                else if (config.OthersRoute != null)
                {
                    destination = CreatePathFromOneOfSemaphores(config.OthersRoute);
                }
            }
            else if (config.FinishedScheduleRoute != null && train.TrainType != TrainType.FREIGHT)
            {
                destination = CreatePathFromOneOfSemaphores(config.FinishedScheduleRoute);
            }

            if (destination == null)
            {
                return false;
            }

            // ReverseIfNeeded is false here, so only subclasses that override it make the train
            // reverse when it is not already heading to the chosen semaphore.
            if (ReverseIfNeeded && !train.HeadsTowards.Equals(destination))
            {
                train.ReverseAsap(false);
            }

            return true;
        }

        /// <summary>
        /// Passes in the editor, or when no destination is configured. Otherwise every configured
        /// destination must show up among the possible ones. For example, configured {A, B} with
        /// possible [B, C, A] shrinks to {A} after B, stays {A} after C, and empties at A,
        /// returning true. With possible [A, C], B is left and it returns false.
        /// </summary>
        public override bool IsConfigurationValid()
        {
            if (!AreSignalsOk())
            {
                return false;
            }

            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                return true;
            }
            
            // A fresh set from ConfiguredDestinations, so removing entries below does not touch
            // the stored configuration.
            ISet<Connection> configuredDestinations = ConfiguredDestinations();
            if (configuredDestinations.Count == 0)
            {
                return true;
            }

            IEnumerable<Connection> possibleDestinations = GetPossibleDestinations();
            foreach (Connection connection in possibleDestinations)
            {
                configuredDestinations.Remove(connection);
                if (configuredDestinations.Count == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedRoutingSensorState(this);
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData()
        {
            return new SavedRailNetworkData(this);
        }
        
        /// <summary>
        /// Collects every connection used by the base and by all overrides; the HashSet keeps a
        /// connection that several stations or types share only once.
        /// </summary>
        public ISet<Connection> ConfiguredDestinations()
        {
            ISet<Connection> requiredDestinations = new HashSet<Connection>();
            
            if (BaseConfiguration == null) 
                return requiredDestinations;  // Is not yet configured

            BaseConfiguration.RoutingTable?.ForEach(route => { requiredDestinations.Add(route.Value); });
            if (BaseConfiguration.OthersRoute != null) 
                requiredDestinations.Add(BaseConfiguration.OthersRoute);
            if (BaseConfiguration.FinishedScheduleRoute != null)
                requiredDestinations.Add(BaseConfiguration.FinishedScheduleRoute);

            foreach (AdvancedRoutingSensorConfig trainTypeConfig in OverrideConfiguration.Values)
            {
                trainTypeConfig.RoutingTable?.Values.ForEach(destination => { requiredDestinations.Add(destination); });
                if (trainTypeConfig.OthersRoute != null) 
                    requiredDestinations.Add(trainTypeConfig.OthersRoute);
                if (trainTypeConfig.FinishedScheduleRoute != null) 
                    requiredDestinations.Add(trainTypeConfig.FinishedScheduleRoute);
            }

            return requiredDestinations;
        }
        
        public override bool IsConfigTransferable(ISavedNodeState savedState)
        {
            return savedState is SavedRoutingSensorState;
        }

        /// <summary>
        /// ClearConfiguration runs before loading so the override dictionary has every train type.
        /// Types missing from the saved state keep those empty configs, while the saved ones
        /// replace them by key.
        /// </summary>
        public override void PasteConfig(ISavedNodeState savedState)
        {
            if (!IsConfigTransferable(savedState))
            {
                return;
            }

            base.PasteConfig(savedState);
            ClearConfiguration();
            
            if (!(savedState is SavedRoutingSensorState savedRoutingSensorState))
            {
                return;
            }

            BaseConfiguration = savedRoutingSensorState.SavedBaseConfiguration.Load();
            savedRoutingSensorState.SavedOverrideConfiguration.ForEach(trainTypeConfiguration =>
            {
                OverrideConfiguration[trainTypeConfiguration.Key] = trainTypeConfiguration.Value.Load();
            });
            
            // Runs after both the base and the overrides are in place, so the check sees the full
            // pasted state before OnConfigurationPasted is raised.
            CheckConfiguration();
            OnConfigurationPasted();
        }

        [Serializable]
        public class SavedRailNetworkData : SavedRailNetworkData<RoutingSensor>
        {
            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(RoutingSensor routingSensor)
                : base(routingSensor)
            {
            }

            /// <summary>
            /// Rebuilds the sensor with the gridPoint-only constructor, so no routing configuration
            /// is created at this step.
            /// </summary>
            public override Node Create()
            {
                return new RoutingSensor(gridPoint);
            }
        }
    }
}
