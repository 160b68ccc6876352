/*
 * Models one outgoing connection of a routing sensor, either for the base configuration (TrainType
 * null) or for one train type's override. Stations caches the routing-table keys that map to this
 * Connection. Every change goes through the routing sensor first. The cache is then rebuilt and
 * every RouteConfigurationPlaceable known to the placeable controller is refreshed, because one
 * table change can move a station or the finished and others routes away from another connection's
 * view. The overridden properties compare the override against the base configuration.
 * Highlighting places a TrackPathPlaceable along the connection's path and removes it again.
 */
using Game.Building.RoutingSensor;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using UnityEngine;

namespace Game.FocusViews.RoutingSensor
{
    public class RouteConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable, ISavedPositionPlaceable
    {
        private readonly Game.Building.RoutingSensor.RoutingSensor routingSensor;
        private bool addingStations;
        private bool highlighted;
        private readonly Path path;
        /// <summary>
        /// Invoked by AddStationClicked with this connection and the toggle state.
        /// </summary>
        private readonly Action<Connection, bool> onAddStation;
        private TrackPathPlaceable highlightedPath;
        /// <summary>
        /// Public and reassigned by RebuildStations; it does not follow routing-table changes until
        /// that method runs.
        /// </summary>
        public List<Station> Stations;

        public override bool ShouldBePooled => true;
        
        /// <summary>
        /// Only meaningful in an override view. It lists base-table stations routed to this
        /// connection that the override does not route here. A new list is built on each access,
        /// and it is empty for the base view.
        /// </summary>
        public IEnumerable<Station> OverridenStations =>
                TrainType.HasValue
                    ? (from pair in routingSensor.BaseConfiguration.RoutingTable
                        where pair.Value == Connection && !Stations.Contains(pair.Key)
                        select pair.Key).ToList()
                    : new List<Station>();
        
        /// <summary>
        /// True when this connection is the finished-schedule route of the configuration this view
        /// edits.
        /// </summary>
        public bool Finished
        {
            get
            {
                if (TrainType.HasValue)
                    return routingSensor.OverrideConfiguration[TrainType.Value].FinishedScheduleRoute == Connection;

                return routingSensor.BaseConfiguration.FinishedScheduleRoute == Connection;
            }
        }

        /// <summary>
        /// True when this connection is the route for all other stations in the configuration this
        /// view edits.
        /// </summary>
        public bool AllOthers
        {
            get
            {
                if (TrainType.HasValue)
                    return routingSensor.OverrideConfiguration[TrainType.Value].OthersRoute == Connection;

                return routingSensor.BaseConfiguration.OthersRoute == Connection;
            }
        }
        public Connection Connection { get; }

        public override bool UsingCanvas => true;

        public Vector2 ConnectorPoint { get; }
        public Vector3 PlacingPosition => GameBoard.ScalePoint(ConnectorPoint);
        /// <summary>
        /// Fixed at construction: a connection without a path counts as unreachable.
        /// </summary>
        public bool Reachable { get; private set; }

        /// <summary>
        /// Concatenates the sensor name and the connection name, so the cache key is per sensor and
        /// connection.
        /// </summary>
        public string KeyForPositionCache => this.routingSensor.Name + this.Connection.Name;

        public Node NodeForPositionCache => this.routingSensor;

        /// <summary>
        /// Override views only. This amounts to AllOthers differing from whether the base routes
        /// others here. Example: base others = X and override others = Y; X gives false ^ true and
        /// Y gives true ^ false, so both are overridden, while another connection Z gives false ^
        /// false.
        /// </summary>
        public bool IsOthersOverriden => TrainType.HasValue && ((routingSensor.BaseConfiguration.OthersRoute == null && AllOthers) || (routingSensor.BaseConfiguration.OthersRoute != null && (AllOthers ^ (routingSensor.BaseConfiguration.OthersRoute == Connection))));
        /// <summary>
        /// The same comparison as IsOthersOverriden, applied to the finished-schedule route.
        /// </summary>
        public bool IsFinishedOverriden => TrainType.HasValue &&
                                           ((routingSensor.BaseConfiguration.FinishedScheduleRoute == null &&
                                               Finished) ||
                                               (routingSensor.BaseConfiguration.FinishedScheduleRoute != null &&
                                                 Finished ^ (routingSensor.BaseConfiguration.FinishedScheduleRoute ==
                                                             Connection)));

        /// <summary>
        /// Base views only; override views always get false. For every TrainType value, it checks
        /// whether that type's override disagrees with the base about this connection. That means
        /// either the others route differs, or the set of stations routed here differs in either
        /// direction.
        /// </summary>
        public bool IsAllTrainsOverriden
        {
            get
            {
                if (TrainType.HasValue)
                    return false;

                foreach (TrainType trainType in Enum.GetValues(typeof(TrainType)))
                {
                    //Route for a specific train type
                    if (routingSensor.BaseConfiguration.OthersRoute == Connection ^ routingSensor.OverrideConfiguration[trainType].OthersRoute == Connection)
                        return true;

                    List<Station> allTrainsStation = (from pair in routingSensor.BaseConfiguration.RoutingTable where pair.Value == Connection select pair.Key).ToList();
                    List<Station> overridenTrainTypeStations = (from pair in routingSensor.OverrideConfiguration[trainType].RoutingTable where pair.Value == Connection select pair.Key).ToList();

                    //For all trains have some station not included in the override
                    if(overridenTrainTypeStations.Any(station => !allTrainsStation.Contains(station)))
                        return true;

                    //For all trains some station not included in the overriden trains station
                    if(allTrainsStation.Any(station => !overridenTrainTypeStations.Contains(station)))
                        return true;
                }
                return false;
            }
        }

        public TrainType? TrainType { get; }
        
        public bool AddingStations
        {
            get => addingStations;
            set
            {
                this.addingStations = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// While there is no content, writes are dropped in both directions, so Active keeps
        /// whatever value it had.
        /// </summary>
        public override bool Active
        {
            get => base.Active;
            set
            {
                if(!this.HasContent)
                    return;
                else 
                    base.Active = value;
            }
        }
        /// <summary>
        /// While stations are being added, un-highlighting is ignored so the path stays drawn. The
        /// path is created only once and only if one exists, so an unreachable connection sets the
        /// flag but draws nothing.
        /// </summary>
        public bool Highlighted
        {
            get => highlighted;
            set
            {
                if(AddingStations && !value)
                    return;
                    
                this.highlighted = value;
                if (this.highlighted)
                {
                    if (this.highlightedPath == null && this.path != null)
                    {
                        this.highlightedPath = new TrackPathPlaceable(this.path.Route, Ctx.Deps.Colors.HighlightedColor);
                        Ctx.Deps.PlaceableController.PlaceCoroutine(this.highlightedPath, Vector3.zero);
                    }
                }
                else
                {
                    if(this.highlightedPath != null)
                        this.DestroyPath();
                }
            }
        }
        
        public bool HasContent => Stations.Count != 0 || Finished || AllOthers || AddingStations;
        
        public bool IsAdvancedSensor => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor);

        /// <summary>
        /// TrainType, Connection and routingSensor must be assigned before RebuildStations, which
        /// reads all three.
        /// </summary>
        public RouteConfigurationPlaceable(Game.Building.RoutingSensor.RoutingSensor routingSensor, Connection connection, Path path, Vector2 placingPoint,
            Action<Connection,bool> onAddStation, TrainType? trainType)
            : base("Assets/Prefabs/Placeables/Focus Views/Routing Sensor/Route Configuration View.prefab")
        {
            this.TrainType = trainType;
            this.Connection = connection;
            this.routingSensor = routingSensor;
            RebuildStations();

            this.ConnectorPoint = placingPoint;
            this.Reachable = path != null;
            this.path = path;
            this.onAddStation = onAddStation;
        }

        /// <summary>
        /// Reads the override table for this train type, or the base table when there is none.
        /// </summary>
        private void RebuildStations()
        {
            Stations = TrainType.HasValue
                ? (from pair in routingSensor.OverrideConfiguration[TrainType.Value].RoutingTable
                    where pair.Value == Connection
                    select pair.Key).ToList()
                : (from pair in routingSensor.BaseConfiguration.RoutingTable where pair.Value == Connection
                    select pair.Key).ToList();
        }

        /// <summary>
        /// Only this placeable is rebuilt and refreshed here, unlike the other mutators.
        /// </summary>
        public void RemoveStation ( Station station )
        {
            this.routingSensor.RemoveRoute( station, TrainType );
            RebuildStations();
            Refresh();
        }

        /// <summary>
        /// Does nothing in the base view. Undoing an override can send the station to another
        /// connection of the same override, so all placeables are rebuilt and refreshed.
        /// </summary>
        public void ResetStation ( Station station )
        {
            if ( ! TrainType.HasValue )
                return;

            this.routingSensor.UndoRouteOverride( station, TrainType.Value );
            
            RebuildAllStations();
            RefreshAll();
        }

        /// <summary>
        /// Passing null clears the route. All views refresh because only one connection can hold
        /// the finished route, so turning it on here turns it off elsewhere.
        /// </summary>
        public void SetFinished(bool isOn)
        {
            this.routingSensor.UpdateFinishedScheduleRoute(isOn ? Connection : null, this.TrainType);
            RefreshAll();
        }

        /// <summary>
        /// Copies the base finished route into the configuration being edited; in the base view
        /// this writes the base value onto itself.
        /// </summary>
        public void ResetFinished()
        {
            this.routingSensor.UpdateFinishedScheduleRoute(routingSensor.BaseConfiguration.FinishedScheduleRoute, this.TrainType);
            RefreshAll();
        }

        public void SetOthers(bool isOn)
        {
            this.routingSensor.UpdateOtherRoute(isOn ? Connection : null, this.TrainType);
            RefreshAll();
        }

        public void ResetOthers()
        {
            this.routingSensor.UpdateOtherRoute(routingSensor.BaseConfiguration.OthersRoute, this.TrainType);
            RefreshAll();
        }

        /// <summary>
        /// Covers every RouteConfigurationPlaceable the controller returns, across connections and
        /// train types.
        /// </summary>
        private void RefreshAll()
        {
            foreach (RouteConfigurationPlaceable routeConfigurationPlaceable in 
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<RouteConfigurationPlaceable>())
            {
                routeConfigurationPlaceable.Refresh();
            }
        }

        private void RebuildAllStations()
        {
            foreach (RouteConfigurationPlaceable routeConfigurationPlaceable in 
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<RouteConfigurationPlaceable>())
            {
                routeConfigurationPlaceable.RebuildStations();
            }
        }

        /// <summary>
        /// The station may previously have been routed to another connection, so every cached list
        /// is rebuilt before the refresh.
        /// </summary>
        public void AddStation(Station station)
        {
            this.routingSensor.UpdateRoute(station, Connection, TrainType);
            RebuildAllStations();
            RefreshAll();
            this.Refresh();            
        }

        public override void Destroy()
        {
            this.DestroyPath();
            base.Destroy();
        }

        /// <summary>
        /// Safe to call with no path placed, thanks to the null-conditional call.
        /// </summary>
        private void DestroyPath()
        {
                
            this.highlightedPath?.Destroy();
            this.highlightedPath = null;
        }

        /// <summary>
        /// True when the base table routes this station anywhere, regardless of connection.
        /// </summary>
        public bool IsStationForAllTrainsTypes(Station station) => 
            this.routingSensor.BaseConfiguration.RoutingTable.ContainsKey(station);
        
        /// <summary>
        /// In an override view, a station is overridden when the base table lacks it or sends it
        /// elsewhere. Example: base routes S to A; S is not overridden in A's view but is
        /// overridden in B's view.
        /// </summary>
        public bool IsOverridenStation(Station station)
        {
            if (!TrainType.HasValue)
                return false;
            
            return !IsStationForAllTrainsTypes(station) || this.routingSensor.BaseConfiguration.RoutingTable[station] != this.Connection;
        }
        

        public void AddStationClicked(bool isOn)
        {
            onAddStation?.Invoke(Connection, isOn);
        }
    }
}
