/*
 * Serializable snapshot of a routing sensor: its lock flag, a base routing configuration and
 * per-train-type overrides, each storing stations by name and nodes through name references. Load
 * applies the snapshot to a RoutingSensor node, using the newer configurations when they exist and
 * otherwise converting the obsolete single table, finished-schedule route and others route.
 * SavedAdvancedRoutingSensorConfig handles saving and loading one configuration; its Load skips
 * entries whose station or connection cannot be resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;
using Game.Railroad.Sensor;

namespace Game.Building.RoutingSensor
{
	[Serializable]
	public class
		SavedRoutingSensorState : SavedAutoSignalSensorState
	{
		//Only fallback
		[Obsolete("Replaced by AdvancedRoutingSensorConfig")]
		public readonly Dictionary<String, SavedNodeNameReference> RoutingTable;
		[Obsolete("Replaced by AdvancedRoutingSensorConfig")]
		public readonly SavedNodeNameReference FinishedScheduleRoute;
		[Obsolete("Replaced by AdvancedRoutingSensorConfig")]
		public readonly SavedNodeNameReference OthersRoute;
		/// <summary>
		/// Keyed by train type; an empty or missing dictionary together with a missing base
		/// configuration makes Load fall back to the older fields.
		/// </summary>
		public readonly Dictionary<Contract.TrainType, SavedAdvancedRoutingSensorConfig>
			SavedOverrideConfiguration;

		public readonly SavedAdvancedRoutingSensorConfig SavedBaseConfiguration;
		private readonly bool Locked;

		private SavedRoutingSensorState()
		{
		}


		public SavedRoutingSensorState(RoutingSensor routingSensor) :
			base(routingSensor)
		{
			Locked = routingSensor.Locked;
			// A base configuration is written on every save, so snapshots made by this constructor
			// always take the newer path in Load.
			SavedBaseConfiguration = new SavedAdvancedRoutingSensorConfig(routingSensor.BaseConfiguration);

			SavedOverrideConfiguration =
				new Dictionary<Contract.TrainType, SavedAdvancedRoutingSensorConfig>();
			routingSensor.OverrideConfiguration.ForEach(trainTypeConfig =>
			{
				SavedOverrideConfiguration.Add(trainTypeConfig.Key,
					new SavedAdvancedRoutingSensorConfig(trainTypeConfig.Value));
			});
		}

		public override void Load(Node toNode, INodeRepository nodeRepository)
		{
			base.Load(toNode, nodeRepository);

			if (toNode is not RoutingSensor routingSensor) return;

			routingSensor.Locked = Locked;
			// The sensor is always set active, and its override table is replaced with an empty
			// one before filling, so overrides it held before do not survive the load.
			routingSensor.Active = true;
			routingSensor.OverrideConfiguration =
				new Dictionary<Contract.TrainType, RoutingSensor.AdvancedRoutingSensorConfig>();
			
			// Older saves have no base configuration or override table, so the obsolete single
			// table is read into the base configuration instead.
			if (SavedBaseConfiguration == null &&
			    (SavedOverrideConfiguration == null || SavedOverrideConfiguration.Count == 0))
			{
				var loadedRoutingTable = new Dictionary<Station, Connection>();

				if (RoutingTable != null)
					foreach (var routingTableEntry in RoutingTable)
					{
						var routingTableKey = routingTableEntry.Key;
						if (!string.IsNullOrEmpty(routingTableKey))
						{
							var stationForName =
								Context.Ctx.Deps.StationRepository.GetStationByName(routingTableKey);
							// A missing station is skipped, and a node that is not a Connection is
							// dropped with the null routes below; two names resolving to the same
							// station make Add throw.
							if (stationForName == null) continue;
							loadedRoutingTable.Add(stationForName,
								routingTableEntry.Value.GetNode() as Connection);
						}
					}

				// These are direct casts, so a node that is not a Connection throws here, while
				// table entries use as and become null.
				var loadedFinishedScheduleRoute = FinishedScheduleRoute != null
					? (Connection) FinishedScheduleRoute.GetNode()
					: null;

				var loadedOthersRoute = OthersRoute != null
					? (Connection) OthersRoute.GetNode()
					: null;

				// The configuration is cleared before the old values are applied, and table
				// entries whose connection resolved to null are then dropped.
				routingSensor.ClearConfiguration();
				routingSensor.UpdateOtherRoute(loadedOthersRoute);
				routingSensor.UpdateFinishedScheduleRoute(loadedFinishedScheduleRoute);
				loadedRoutingTable.Where(pair => pair.Value != null).ForEach(routeToAdd =>
				{
					routingSensor.UpdateRoute(routeToAdd.Key, routeToAdd.Value);
				});
			}
			else
			{
				// The saved base replaces the sensor's base configuration, and each saved override
				// is loaded into the freshly created table under its train type.
				routingSensor.BaseConfiguration = SavedBaseConfiguration.Load();
				SavedOverrideConfiguration.ForEach(savedConfig =>
				{
					routingSensor.OverrideConfiguration.Add(savedConfig.Key, savedConfig.Value.Load());
				});
			}
		}

		public class SavedAdvancedRoutingSensorConfig
		{
			public Dictionary<String, SavedNodeNameReference> SavedRoutingTable;
			public SavedNodeNameReference FinishedScheduleRoute;
			public SavedNodeNameReference OthersRoute;

			private SavedAdvancedRoutingSensorConfig()
			{
			}

			public SavedAdvancedRoutingSensorConfig(
				RoutingSensor.AdvancedRoutingSensorConfig advancedRoutingSensorConfig)
			{
				// Stations are stored by name, so Load resolves them again through the station
				// repository.
				SavedRoutingTable = new Dictionary<string, SavedNodeNameReference>();
				advancedRoutingSensorConfig.RoutingTable.ForEach(route =>
				{
					SavedRoutingTable.Add(route.Key.Name, new SavedNodeNameReference(route.Value));
				});
				// Null routes are left unset, and Load then turns them back into null connections.
				if (advancedRoutingSensorConfig.FinishedScheduleRoute != null)
				{
					FinishedScheduleRoute =
						new SavedNodeNameReference(advancedRoutingSensorConfig.FinishedScheduleRoute);
				}

				if (advancedRoutingSensorConfig.OthersRoute != null)
				{
					OthersRoute = new SavedNodeNameReference(advancedRoutingSensorConfig.OthersRoute);
				}
			}

			public RoutingSensor.AdvancedRoutingSensorConfig Load()
			{
				var loadedRoutingTable = new Dictionary<Station, Connection>();
				if (SavedRoutingTable != null)
				{
					foreach (var routingTableEntry in SavedRoutingTable)
					{
						var routingTableKey = routingTableEntry.Key;
						if (!string.IsNullOrEmpty(routingTableKey))
						{
							var station = Context.Ctx.Deps.StationRepository.GetStationByName(routingTableKey);
							if (station == null) continue;

							// Unlike the legacy path, an entry whose connection does not resolve
							// is skipped here rather than stored as null.
							var route = routingTableEntry.Value.GetNode() as Connection;
							if (route == null) continue;
							
							loadedRoutingTable.Add(station, route);
						}
					}
				}

				var loadedFinishedScheduleRoute = FinishedScheduleRoute != null
					? (Connection) FinishedScheduleRoute.GetNode()
					: null;

				var loadedOthersRoute = OthersRoute != null
					? (Connection) OthersRoute.GetNode()
					: null;

				return new RoutingSensor.AdvancedRoutingSensorConfig(loadedRoutingTable,
					loadedFinishedScheduleRoute, loadedOthersRoute);
			}
		}
	}
}
