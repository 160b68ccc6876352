/*
 * Models a depot track that parks service locomotives, owns their service routes and runs, and
 * saves and restores that state. The track has two endpoints: the entry point and a point offset
 * far from it. Parked locos sit in StabledTrains. BuyLocomotive and StableTrain add to that list,
 * DispatchTrain removes a loco and spawns it out through the entry's outlet track, and
 * TrainArrived parks it again when it returns. SavedMaintenanceDepotState stores the routes and
 * the unfinished runs. Its Load rebuilds the routes, collects runs still to resume into
 * PendingRuns, and recreates idle locos from the saved locomotive list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Maintenance;
using Game.Maintenance.Routes;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Train;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Represents a Maintenance Depot, a special type of Connection that serves as a parking place for Service Locomotives.
	/// Internally, it is a simple track with an Entry at the end.
	/// </summary>
	public class MaintenanceDepot : Connection, ISpotConnection, IFocusViewModel
	{
		/// <summary>
		/// Added to the entry point to place the far end of the track; for example, an entry at (3,
		/// 4) gives a track end of (20003, 20004).
		/// </summary>
		private static readonly Vector2 trackEndGridPointOffset = new Vector2(20000, 20000);
		
		/// <summary>
		/// Holds the parked service locomotives and counts against Capacity in AvailableSlots;
		/// locos out on a run are not in this list.
		/// </summary>
		public readonly List<Train.Train> StabledTrains = new List<Train.Train>();
		public readonly List<ServiceRoute> Routes = new List<ServiceRoute>();
		public readonly List<ServiceRouteRun> Runs = new List<ServiceRouteRun>();
		/// <summary>
		/// Set by SavedMaintenanceDepotState.Load and left null when nothing is pending;
		/// NonSerialized keeps it out of the saved data.
		/// </summary>
		[NonSerialized]
		public List<SavedServiceRouteRun> PendingRuns;
		public override float Length => 1200;
		
		private MaintenanceDepotEntry entry;
		
		public const int ServiceLocoMaxSpeedKmph = 100;
		
		public Vector2 TrackEndGridPoint => EndPointGridPoints[1];

		private MaintenanceDepot(Vector2[] endPointGridPoints): base(endPointGridPoints) { }

		/// <summary>
		/// Builds both endpoints from the entry point and sets MaxSpeedIdx to the last index of
		/// Speeds.
		/// </summary>
		public MaintenanceDepot(Vector2 entryGridPoint, BoardMaintenanceDepot boardDepot):
			this(MaintenanceDepotEndPoints(entryGridPoint))
		{
			BoardNode = boardDepot;
			MaxSpeedIdx = Speeds.Count - 1;
		}
		
		/// <summary>
		/// Index 0 is the entry and index 1 is the track end, which TrackEndGridPoint reads.
		/// </summary>
		private static Vector2[] MaintenanceDepotEndPoints(Vector2 entryGridPoint)
		{
			return new[]
			{
				entryGridPoint,
				entryGridPoint + trackEndGridPointOffset
			};
		}

		public Vector2 SpotGridPoint => Entry.GridPoint;
		public override bool Discontinuity => true;

		public BoardMaintenanceDepot BoardMaintenanceDepot => (BoardMaintenanceDepot) BoardNode;

		public override BoardConnection BoardConnection => BoardMaintenanceDepot;

		/// <summary>
		/// Removing any route with the same Uuid first keeps Uuids unique in Routes, so re-adding a
		/// route replaces the old one; a null route is ignored.
		/// </summary>
		public void AddRoute(ServiceRoute route)
		{
			if (route == null)
				return;
			RemoveRoute(route.Uuid);
			route.OwningDepot = this;
			Routes.Add(route);
		}

		/// <summary>
		/// Returns false when no route has this Uuid; otherwise clears the route's OwningDepot
		/// back-reference and, when a ServiceRouteController exists, evicts its resolve cache for
		/// that route.
		/// </summary>
		public bool RemoveRoute(string uuid)
		{
			var index = Routes.FindIndex(r => r.Uuid == uuid);
			if (index < 0)
				return false;
			var route = Routes[index];
			route.OwningDepot = null;
			Routes.RemoveAt(index);
			Ctx.Deps?.ServiceRouteController?.EvictResolveCache(route);
			return true;
		}

		public ServiceRoute GetRoute(string uuid)
		{
			return Routes.Find(r => r.Uuid == uuid);
		}

		/// <summary>
		/// The entry is found lazily and cached; while no entry endpoint exists the result stays
		/// null and the lookup is retried on the next access. Destroy resets the cache.
		/// </summary>
		public MaintenanceDepotEntry Entry
		{
			get { return entry ??= EndPoints.OfType<MaintenanceDepotEntry>().SingleOrDefault(); }
		}

		/// <summary>
		/// The single Track attached to the entry, which DispatchTrain uses as the way out; null
		/// when there is no entry or no such track.
		/// </summary>
		public Track Outlet
		{
			get
			{
				var e = Entry;
				return e == null ? null : e.Connections.OfType<Track>().SingleOrDefault();
			}
		}

		public int Capacity
		{
			get => GetStablingPerDepot();
		}
		public int Upkeep
		{
			get => 0;
		}

		public string DepotName
		{
			get => FriendlyName ?? "Maintenance Depot";
		}

		/// <summary>
		/// For example, with ExpandedServiceCapacity researched (capacity 5) and 3 locos parked, 2
		/// slots are free.
		/// </summary>
		public int AvailableSlots
		{
			get => Capacity - StabledTrains.Count;
		}
		public int TotalUpkeep
		{
			get => 0;
		}

		public Vector3 Position
		{
			get => BoardNode.Position;
		}

		/// <summary>Gets a copy of the parked service locomotives. Does not include active runs.</summary>
		public List<Train.Train> GetParkedServiceLocos()
		{
			return new List<Train.Train>(StabledTrains);
		}

		/// <summary>
		/// Counts distinct reporting numbers, so two train objects sharing a number count once; the
		/// result feeds the purchase price and the refund.
		/// </summary>
		public static int GetGlobalServiceLocoCount()
		{
			return Ctx.Deps.TrainRepository.Trains
				.Where(t => t.IsServiceLoco)
				.Select(t => t.ReportingNumber)
				.Distinct()
				.Count();
		}

		/// <summary>
		/// ExpandedServiceCapacity (5) is checked before AdditionalServiceCapacity (2); with
		/// neither, or with no research controller, each depot holds 1.
		/// </summary>
		public static int GetStablingPerDepot()
		{
			var research = Ctx.Deps.ResearchController;
			if (research != null)
			{
				if (research.HasResearched(ResearchController.Research.ExpandedServiceCapacity))
					return 5;
				if (research.HasResearched(ResearchController.Research.AdditionalServiceCapacity))
					return 2;
			}
			return 1;
		}

		public override string GetNamePrefix()
		{
			return "Maintenance Depot";
		}

		public override ISavedNodeState GetSavedState()
		{
			return new SavedMaintenanceDepotState(this);
		}

		public override ISavedRailNetworkData GetSavedRailNetworkData()
		{
			return new SavedRailNetworkData(this);
		}

		/// <summary>
		/// Returns null and leaves the wallet untouched when no slot is free or the price can't be
		/// afforded. The price comes from the global loco count before the new loco is added. A
		/// reporting number is generated only when none is passed in.
		/// </summary>
		public Train.Train BuyLocomotive(MaintenanceBalanceProfile profile, string uuid = null, string reportingNumber = null, bool free = false)
		{
			if (AvailableSlots <= 0)
				return null;

			if (!free)
			{
				var price = LocoUpkeepCalculator.GetLocoPurchasePrice(GetGlobalServiceLocoCount(), profile);
				Wallet wallet = Ctx.Deps.GameControllers.Wallet;
				Wallet.BalanceChange change = new Wallet.BalanceChange(-price);
				if (!wallet.CanAfford(change))
					return null;
				wallet.UpdateWallet(change);
			}

			if (reportingNumber == null)
				reportingNumber = GenerateServiceLocoReportingNumber();
			var train = CreateServiceLocoTrain(reportingNumber, uuid);
			StableTrain(train);
			Ctx.Deps.EventManager.TriggerServiceLocoRosterChanged(this);
			return train;
		}

		/// <summary>
		/// Only a parked service loco can be sold, so a loco out on a run is refused. The refund
		/// uses the global count before the loco leaves the repository.
		/// </summary>
		public bool SellServiceLocoTrain(Train.Train train, MaintenanceBalanceProfile profile)
		{
			if (train == null) return false;
			if (!train.IsServiceLoco) return false;
			if (!StabledTrains.Contains(train)) return false;
			var refund = LocoUpkeepCalculator.GetLocoRefund(GetGlobalServiceLocoCount(), profile);
			if (refund > 0)
				Ctx.Deps.GameControllers.Wallet.UpdateWallet(new Wallet.BalanceChange(refund));
			StabledTrains.Remove(train);
			train.ClearOccupiedNodes();
			Ctx.Deps.TrainRepository.Remove(train);
			Ctx.Deps.EventManager.TriggerServiceLocoRosterChanged(this);
			return true;
		}

		/// <summary>For load, multiplayer replication, or tests: service loco with no movement/schedule.</summary>
		public static Train.Train CreateServiceLocoTrain(string reportingNumber, string uuid = null)
		{
			var vehicle = new Locomotive { IsServiceUnit = true, ServiceReportingNumber = reportingNumber };
			// The speed limit is given in km/h and divided by 3.6 to get m/s (100 / 3.6 ≈ 27.8).
			// Adding the train to the repository makes it visible to GetGlobalServiceLocoCount and
			// GenerateServiceLocoReportingNumber.
			var train = new Train.Train(uuid, reportingNumber, ServiceLocoMaxSpeedKmph / 3.6f, new List<StationVisit>(), new List<Vehicle> { vehicle }, false, null);
			train.IsServiceLoco = true;
			train.AdHoc = true;
			train.MaintenanceMode = true;
			Ctx.Deps.TrainRepository.AddTrain(train);
			return train;
		}

		/// <summary>Save replay: head sitting on a station load/unload entry, Disposed so it is not driven.</summary>
		public static Train.Train CreateParkedServiceLocoAtSink(SinkEntry sink, string uuid = null, string reportingNumber = null)
		{
			// The loco is marked Disposed so it is not driven, and ParkedAtSink records where it
			// stands; ExitViaSink is false.
			var train = CreateServiceLocoTrain(reportingNumber, uuid);
			train.InitPreexistingTrain();
			train.Disposed = true;
			train.ExitViaSink = false;
			train.ParkedAtSink = sink;
			return train;
		}

		/// <summary>
		/// Takes the highest numeric suffix after "SL-" among service locos, then probes upward
		/// until no train uses the name. For example, with SL-03 and SL-07 present this returns
		/// "SL-08"; D2 pads to at least two digits, and suffixes that are not numbers are skipped.
		/// </summary>
		public static string GenerateServiceLocoReportingNumber()
		{
			var maxN = 0;
			foreach (var t in Ctx.Deps.TrainRepository.Trains)
			{
				if (!t.IsServiceLoco || t.ReportingNumber == null || !t.ReportingNumber.StartsWith("SL-"))
					continue;
				if (int.TryParse(t.ReportingNumber.Substring(3), out var n) && n > maxN)
					maxN = n;
			}
			var candidate = maxN + 1;
			var name = $"SL-{candidate:D2}";
			while (Ctx.Deps.TrainRepository.GetTrainByReportingNumber(name) != null)
			{
				candidate++;
				name = $"SL-{candidate:D2}";
			}
			return name;
		}

		/// <summary>Park a service locomotive at the end of this depot track.</summary>
		public void StableTrain(Train.Train train)
		{
			// Marks the loco as occupying this depot and sets Disposed so it is not driven while
			// parked. No roster event is fired here; callers such as BuyLocomotive fire it.
			train.OccupiedNodes.Add(this);
			train.InitPreexistingTrain();
			train.Disposed = true;
			StabledTrains.Add(train);
		}

		/// <summary>Dispatch a stabled service locomotive out the outlet end of the depot track.</summary>
		public bool DispatchTrain(Train.Train train)
		{
			// Every check must pass: the loco is parked, the depot and entry are operational, and
			// the outlet exists, is operational and is Free. On any failure the loco stays parked
			// and false is returned.
			if (!StabledTrains.Contains(train))
				return false;
			if (!ConstructionGate.IsOperational(this) || !ConstructionGate.IsOperational(Entry))
				return false;
			var outlet = Outlet;
			if (outlet == null || !ConstructionGate.IsOperational(outlet) || outlet.AllocationState != Node.State.Free)
				return false;
			StabledTrains.Remove(train);
			train.Disposed = false;
			// Facing away from the track end and with reverse orders cleared, the spawned loco
			// leaves toward the outlet.
			train.GoForward = false;
			train.ClearReverseOrders();
			Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrain(train, this);
			Ctx.Deps.EventManager.TriggerServiceLocoRosterChanged(this);
			return true;
		}

		/// <summary>
		/// Fires no roster event, unlike DispatchTrain.
		/// </summary>
		public void TrainDeparted(Train.Train train)
		{
			StabledTrains.Remove(train);
		}
		
		/// <summary>Re-park loco when a service run returns to this depot.</summary>
		public void TrainArrived(Train.Train train)
		{
			// Trains that are not service locos are ignored. The run is finished before the loco
			// is parked again. No slot check is done here; ShallTrainStopHere limits entry.
			if (!train.IsServiceLoco)
				return;
			train.ClearReverseOrders();
			train.GoForward = false;
			Ctx.Deps.ServiceRouteController?.FinishRunOnStabled(train);
			StabledTrains.Add(train);
			Ctx.Deps.EventManager.TriggerServiceLocoRosterChanged(this);
		}

		public override StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
		{
			// A stop reason from the base class takes priority over the depot's own entry rules.
			var baseReason = base.ShallTrainStopHere(train, previousNode);
			if (baseReason != StopReason.NoStop)
				return baseReason;
			// Only a lone service locomotive may enter the depot, and only while a slot is free.
			if (!train.IsServiceLoco || train.Vehicles.Count != 1)
				return StopReason.TrackEnd;
			if (AvailableSlots <= 0)
				return StopReason.TrackEnd;
			return StopReason.NoStop;
		}

		public override bool ShallDisposeTrain(Train.Train train)
		{
			// Disposes only a train lying wholly on this depot (head and tail both here) that is
			// not heading back toward the entry.
			if (!ReferenceEquals(train.Head, this))
				return false;
			if (!ReferenceEquals(train.Head, train.Tail))
				return false;
			if (train.HeadsTowards is MaintenanceDepotEntry)
				return false;
			return true;
		}

		public override void Destroy()
		{
			base.Destroy();
			entry = null;
		}

		[Serializable]
		public class SavedRailNetworkData : SavedRailNetworkData<MaintenanceDepot>
		{
			private SavedRailNetworkData() { }
			public SavedRailNetworkData(MaintenanceDepot depot) : base(depot) { }

			/// <summary>
			/// Rebuilt from the saved endpoints through the private constructor, which sets neither
			/// BoardNode nor MaxSpeedIdx.
			/// </summary>
			public override Node Create() => new MaintenanceDepot(endPointGridPoints);
		}
	}
	
	[Serializable]
	public class SavedServiceLocomotive
	{
		public string Name; // reporting number
		/// <summary>
		/// Load recreates only locos whose State is Idle.
		/// </summary>
		public ServiceLocoState State;
		public string CurrentAssignment;
		public float ReadinessPercent;

		private SavedServiceLocomotive() { }
	}

	[Serializable]
	public class SavedMaintenanceDepotState : SavedConnectionState
	{
		public List<SavedServiceLocomotive> SavedLocomotives;
		public List<SavedServiceRoute> Routes;
		public List<SavedServiceRouteRun> Runs;

		private SavedMaintenanceDepotState() { }

		public SavedMaintenanceDepotState(MaintenanceDepot depot) : base(depot)
		{
			// Saves every route but only runs that are unfinished and still have both a loco and a
			// route.
			Routes = depot.Routes.Select(r => new SavedServiceRoute(r)).ToList();
			Runs = depot.Runs
				.Where(run => run is { Finished: false, Loco: not null, Route: not null })
				.Select(run => new SavedServiceRouteRun(run)).ToList();
		}

		public override void Load(Node toNode, INodeRepository nodeRepository)
		{
			base.Load(toNode, nodeRepository);
			if (toNode is not MaintenanceDepot d)
				return;
			
			if (Routes != null)
			{
				foreach (var savedRoute in Routes)
				{
					d.AddRoute(savedRoute.ToServiceRoute());
				}
			}

			// Runs to resume come from two places: saved runs that have a route and a loco Uuid,
			// and each saved route's ActiveRun that has a loco Uuid but no route, which gets its
			// route filled in first.
			var pending = new List<SavedServiceRouteRun>();
			if (Runs != null)
			{
				foreach (var run in Runs)
				{
					if (run == null || run.Route == null || string.IsNullOrEmpty(run.LocoUuid))
						continue;
					pending.Add(run);
				}
			}

			if (Routes != null)
			{
				foreach (var route in Routes)
				{
					var liveRun = route.ActiveRun;
					if (liveRun == null || string.IsNullOrEmpty(liveRun.LocoUuid) || liveRun.Route != null)
						continue;
					liveRun.Route = route;
					pending.Add(liveRun);
				}
			}

			// Stores null instead of an empty list when nothing is pending.
			d.PendingRuns = pending.Count > 0 ? pending : null;

			if (SavedLocomotives == null || SavedLocomotives.Count == 0)
				return;

			// Only idle locos are recreated, and only when no train already has the reporting
			// number, so the same loco is not created twice.
			foreach (var saved in SavedLocomotives)
			{
				if (saved.State != ServiceLocoState.Idle)
					continue;
				if (Ctx.Deps.TrainRepository.GetTrainByReportingNumber(saved.Name) != null)
					continue;
				var train = MaintenanceDepot.CreateServiceLocoTrain(saved.Name);
				d.StableTrain(train);
			}
		}
	}

}
