/*
 * Models a station as a serializable set of tracks keyed by int, with per-train-type weights,
 * waiting trains and contract balances. Its state (active, border, sign-only) is derived from
 * those tracks on each read. Identity rests on Name alone: the operators, Equals and GetHashCode
 * all compare or hash Name. Construction takes an index from the station repository when a game
 * context exists and picks a color from the pool by modulo. Bulldozing detaches the station from
 * the repository and the board.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Board;
using Game.Building;
using Game.Contract;
using Game.Context;
using Game.Railroad.Sensor;
using Game.Train;
using UnityEngine;

namespace Game.Railroad {

	/// <summary>
	/// Station aka Station yard aka Coach Yard within actual Station aka Station
	/// or Station Sign aka Station Zone aka Signal Zone aka Track zone aka Station Yard aka Where Trains shall be accepted/ spawned
	/// </summary>
	[System.Serializable]
	public class Station : IGrabbableModelObject, IModelObject, IFocusViewModel {
		/// <summary>
		/// These runtime links are excluded from serialization, so a deserialized station does not
		/// carry them.
		/// </summary>
		[System.NonSerialized][System.Runtime.Serialization.IgnoreDataMember]
		public StationSign StationSign;
		[System.NonSerialized][System.Runtime.Serialization.IgnoreDataMember]
		public Game.Building.Waypoint.BoardWaypoint WaypointMarker;
		public bool IsWaypoint;

		public string Name;
		public string LocalizedName;
		public char LevelChar;
		public Dictionary<int, Track> Tracks = new Dictionary<int, Track>();
		public Dictionary<TrainType, int> Weights = new Dictionary<TrainType, int> {
			{TrainType.COMMUTER, 0},
			{TrainType.IC, 0},
			{TrainType.REG, 0},
			{TrainType.FREIGHT, 0},
		};
		public bool MayBeInitial;
		public List<Train.Train> WaitingTrains = new List<Train.Train>();
		public CoachYard CoachYard;
		public bool AutoAccept;
		public bool AutoReverse;
		public int StationIndex;
		public int StationColorIndex;

		public ContractBalances ContractBalances;

		public Vector2? GridPoint { get; set; }

		public Vector2? GrabbedFrom => GridPoint;

		public bool BorderStation {
			get {
				// Null tracks are skipped. Any track with a sink makes the station a border
				// station, whether or not the track is active.
				return Tracks.Values.Any(track => track != null && track.HasSink);
			}
		}

		public IEnumerable<Train.Train> ArrivalWaitingTrains {
			get {
				// Arrival and reuse trains split WaitingTrains into two disjoint sets by
				// IsReuseType.
				return WaitingTrains.Where(train => !TrainToAcceptFromCoachYard(train));
			}
		}

		public IEnumerable<Train.Train> ReuseWaitingTrains {
			get {
				return WaitingTrains.Where(TrainToAcceptFromCoachYard);
			}
		}

		public bool Active {
			get {
				return Tracks.Values.Any(track => track?.Active ?? false);
			}
		}
        
		public bool IsSignOnly => Tracks.Count == 0;

		public bool HasActiveBorderPlatform {
			get {
				// This is stricter than BorderStation: the track must be active and must have an
				// active sink entry among its end points.
				return Tracks.Values.Any(track =>
					track.Active && track.EndPoints.OfType<SinkEntry>().Any(sink => sink.Active));
			}
		}

		public bool BuiltFromInventory { get; set; }

		public IBoardObject BoardObject => StationSign;
		string IModelObject.Name => Name;
		string IModelObject.FriendlyName => LocalizedName;
		// A station has no model-object save data; it is sent over the network by reference only.
		ISavedModelObjectData IModelObject.GetSavedModelObjectData() => null;
		void IModelObject.SetNameAfterLoad(string name) => Name = name;

		/// <summary>
		/// Only active contracts whose TrainType differs from the enum's default value count.
		/// </summary>
		public bool HasPassengerContract => Ctx.Deps.ContractController.Contracts.Any(c => c.IsActive && c.TrainType != default(TrainType) && c.Stations.Contains(this));

		public Station(string name, char levelChar, bool mayBeInitial, Dictionary<TrainType, int> weights, bool autoAccept, bool autoReverse)
			: this(name, levelChar) {
			this.MayBeInitial = mayBeInitial;
			this.Weights = weights;
			this.AutoAccept = autoAccept;
			this.AutoReverse = autoReverse;
		}

		/// <summary>
		/// This bypasses the other constructor's setup, so ContractBalances stays null and
		/// StationIndex stays zero unless set later.
		/// </summary>
		private Station() {
		}

		public Station(string name, char levelChar) {
			Name = name;
			LocalizedName = name;
			LevelChar = levelChar;
			MayBeInitial = true;
			ContractBalances = new ContractBalances(this);
			// Without a context, the index falls back to the level char's code, so 'A' gives 65.
			StationIndex = Ctx.Deps?.StationRepository.NextStationIndex ?? levelChar;
			if (Ctx.Deps?.Colors.StationColorPool != null) {
				// For example, index 7 with a pool of 5 colors gives color 2. Without a pool, the
				// color index stays 0.
				StationColorIndex = StationIndex % Ctx.Deps.Colors.StationColorPool.Length;
			}
		}

	
		protected bool Equals(Station other) {
			return Name == other.Name;
		}

		public static bool operator ==(Station left, Station right) {
			return Equals(left, right);
		}

		public static bool operator !=(Station left, Station right) {
			return !Equals(left, right);
		}

		public override bool Equals(object obj) {
			if (obj is null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type match is required, so instances of different runtime types are never
			// equal even with the same Name.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((Station) obj);
		}

		public override int GetHashCode() {
			return (Name != null ? Name.GetHashCode() : 0);
		}

		public override string ToString() {
			return $"Station {LevelChar} {Name}";
		}

		/// <summary>
		/// The train reverses only if every check passes: AutoReverse is set, the platform has no
		/// sink and no departure sensor, and it has exactly one dead end, which the train heads
		/// towards.
		/// </summary>
		public void ProcessAutoReverse(Train.Train train, Track platform) {
			if (!AutoReverse) {
				return;
			}

			if (platform.HasSink) {
				return;
			}

			if (platform.TrackAccessoryContainers.Any(c =>
				    c.Value.GetTrackAccessoryOfType<DepartureSensor>() != null)) {
				// temporary circulars have an departure sensor. Automatically reversing would destroy commuter expanses
				return;
			}
			
			if (platform.DeadEnds.Count() != 1) {
				return;
			}

			if (platform.DeadEnds.Single() != train.HeadsTowards) {
				return;
			}

			train.ReverseAsap(false);
		}



		private bool TrainToAcceptFromCoachYard(Train.Train t) {
			return t.IsReuseType;
		}

		public void OnBulldozedIrreversibly() {
			GridPoint = null;
			Ctx.Deps.StationRepository.RemoveStation(this);
			// The loop iterates a copy, so removing platforms cannot disturb enumeration of
			// Tracks.
			foreach (var platform in new Dictionary<int, Track>(Tracks)) {
				// The first unassigned track ends the whole method, leaving any later tracks
				// unremoved.
				if (!platform.Value.IsAssignedAsPlatform) {
					// avoid recursion
					return;
				}
				Ctx.Deps.GameBoard.RemovePlatform(platform.Value.Platform);
			}
		}
	}
}
