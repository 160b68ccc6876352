using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using JetBrains.Annotations;

namespace Game.Shunting.GoToPlatform
{
	/// <summary>
	/// <see cref="ShuntingCommand"/> for routing a train to the platform of a scheduled <see cref="StationVisit"/>.
	/// </summary>
	public class GoToPlatformShuntingCommand : IShuntingCommand
	{
		#region IShuntingCommand implementation

		/// <inheritdoc/>
		public bool TriggerNext => false;

		/// <inheritdoc/>
		public bool ContinuationExpected => false;

		/// <inheritdoc/>
		public Path Simulate([CanBeNull] Semaphore executedOn, Train.Train train)
		{
			// The preview always allows occupied shunting tracks, so it can show a path that
			// Trigger only uses after its stricter search fails.
			StationVisit stationVisit = StationVisit(train);
			return FindPath(executedOn, stationVisit?.Platform, stationVisit?.Station, true);
		}

		/// <inheritdoc/>
		public bool Trigger(ref Train.Train train, Semaphore signal)
		{
			StationVisit stationVisit = StationVisit(train);
			// First, try to find a path to a platform on any track of the scheduled station that does  not occupy shunting tracks.
			Path path = FindPath(signal, stationVisit?.Platform, stationVisit?.Station, false);
			// If no path avoiding occupied shunting tracks was found, the train can be backwards shunted over a shunting track.
			if (path == null)
			{
				// In that case, a path should be searched without shunting track restriction.
				path = FindPath(signal, stationVisit?.Platform, stationVisit?.Station, true);
			}

			if (path == null)
			{
				// If no path to an assigned platform (track or for complete station) could be found, the command failed.
				return false;
			}
			else
			{
				// Only the destination is handed on; the routing controller builds its own path to
				// it, and success means it returned one.
				return Ctx.Deps.RoutingController.CreatePath(signal, path.Destination, false, false) != null;
			}
		}

		/// <param name="executedOn">The <see cref="Semaphore"/> on which the command was executed and is the paths get searched from. If <see langword="null"/>, the whole path is searched by the interlocking.</param>
		/// <param name="platform">The platform of the <see cref="Schedule.StationVisit"/> to which the path should be searched. If <see langword="null"/> but <paramref name="station"/> is an <see cref="Station"/>, a path to any track to that station is searched. If both are <see langword="null"/>, any path to any platform gets searched for.</param>
		/// <param name="station">The <see cref="Station"/> of the <see cref="Schedule.StationVisit"/> to which the path should be searched. If <see langword="null"/> and <paramref name="platform"/> is not <see langword="null"/>, the <see cref="Station"/> of the <paramref name="platform"/> is searched to. If both are <see langword="null"/>, any path to any platform gets searched.</param>
		/// <param name="allowNonFreeNodes"><see langword="true"/>, if a path, that would lead train onto an occupied shunting track, should be returned.</param>
		public static Path FindPath(Semaphore executedOn, IPlatformConnection platform, Station station, bool allowNonFreeNodes)
		{
			// Without a start signal no path is returned, whether or not a platform is given. With
			// a platform, the first possible path to its connection is taken. Otherwise the first
			// path ending on an assigned platform (of the given station, if any) is taken.
			return platform == null
				       ? executedOn == null
					         ? null
					         : station == null
						         ? Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, false, allowNonFreeNodes, false).FirstOrDefault(path => path.Destination is IPlatformConnection { IsAssignedAsPlatform: true })
						         : Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, false, allowNonFreeNodes, false).FirstOrDefault(path => path.Destination is IPlatformConnection { IsAssignedAsPlatform: true } platformConnection && platformConnection.Platform.Station == station)
				       : executedOn == null
					       ? null
					       : Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, platform.PlatformConnection, false, allowNonFreeNodes, false).FirstOrDefault();
		}

		/// <inheritdoc cref="IShuntingCommand.ExecutionFinished"/>
		/// <remarks>The <see cref="IShuntingCommand.ExecutionFinished"/> method for the go to platform shunting command returns true, if the train has stopped at least once on a platform which is assigned to the scheduled <see cref="StationVisit"/> its entering. The train is also checked for a scheduled <see cref="StationVisit"/> if none has been assigned as entering so far: If a scheduled <see cref="StationVisit"/> is queued up, it is tried to be assigned to the train and checked for tracks now being assigned as platforms. Trains being at the platform of an already departed <see cref="StationVisit"/> wont confirm a <see cref="GoToPlatformShuntingCommand"/> anymore.</remarks>
		[Pure]
		public bool ExecutionFinished(Train.Train train)
		{
			StationVisit nextStationVisit = StationVisit(train);
			if (nextStationVisit == null)
			{
				// With no visit left to reach, the command reports finished so it does not hold
				// the train.
				return true; // out of schedule, nothing to block!
			}

			// For a stopping visit the train must be nearly at rest (below 0.01 in either
			// direction) before occupancy counts. Non-stop visits skip the speed check.
			if (nextStationVisit.NonStop == false && Math.Abs(train.CurrentSpeed) > 0.01)
			{
				return false; // the station is has stopping enable and the train did not stop on a platform yet.
			}

			// Without a fixed platform, any track assigned as a platform of the visit's station
			// counts. Otherwise the train must occupy exactly that platform connection.
			return train.OccupiedNodes.OfType<IPlatformConnection>().Any(platformConnection => nextStationVisit.Platform == null ? platformConnection.IsAssignedAsPlatform && nextStationVisit.Station == platformConnection.Platform.Station : nextStationVisit.Platform == platformConnection); // is the entering station visit assigned?
		}

		/// <inheritdoc cref="IShuntingCommand.Clone"/>
		public IShuntingCommand Clone()
		{
			return new GoToPlatformShuntingCommand();
		}

		/// <inheritdoc cref="IShuntingCommand.Placeable"/>
		public IShuntingCommandPlaceable Placeable(Semaphore executedOn, [CanBeNull] Train.Train train)
		{
			if (train == null)
			{
				// Without a train no visit is known, so the placeable carries no platform or
				// station.
				return new GoToPlatformShuntingCommandPlaceable(this, executedOn, IShuntingCommandPlaceable.EPhase.Enqueued);
			}

			StationVisit stationVisit = StationVisit(train);
			return new GoToPlatformShuntingCommandPlaceable(this, executedOn, stationVisit?.Platform?.Platform, stationVisit?.Station, IShuntingCommandPlaceable.EPhase.Enqueued);
		}

		/// <summary>
		/// Returns the visit the train is at or heading to, in priority order: the last actual
		/// visit if not yet departed, then the next scheduled visit, then the first scheduled visit
		/// of the next leg train. Returns null for a null train or when all three are missing.
		/// </summary>
		public static StationVisit StationVisit(Train.Train train)
		{
			StationVisit arrived = train?.ActualVisits.LastOrDefault();
			if (arrived is { Departed: false })
			{
				return arrived;
			}

			StationVisit next = train?.NextStationVisit();
			if (next != null)
			{
				return next;
			}

			StationVisit leg = train?.NextLegTrain?.FirstScheduled;
			if (leg != null)
			{
				return leg;
			}

			return null;
		}

		#endregion

		#region IEquatable implementation

		/// <inheritdoc cref="IEquatable{T}.Equals(IShuntingCommand?)"/>
		// ReSharper disable once MemberCanBeMadeStatic.Local
		// ReSharper disable once ConvertToStaticMethod
		private bool Equals(GoToPlatformShuntingCommand other)
		{
			// The command has no state, so any two instances are equal.
			return true;
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj.GetType() == GetType() && Equals((GoToPlatformShuntingCommand)obj);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// Hashing by type keeps equal instances on equal hash codes.
			return GetType().GetHashCode();
		}

		#endregion

		#region Save / Load

		/// <inheritdoc cref="IShuntingCommand.GetSavedShuntingCommand"/>
		public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
		{
			return new SavedGoToPlatformShuntingCommand(this);
		}

		/// <summary>
		/// A saved <see cref="GoToPlatformShuntingCommand"/>.
		/// </summary>
		[Serializable]
		public class SavedGoToPlatformShuntingCommand : IShuntingCommand.SavedShuntingCommand
		{
			private SavedGoToPlatformShuntingCommand()
			{
			}

			/// <summary>
			/// Nothing to store; loading rebuilds a stateless command.
			/// </summary>
			public SavedGoToPlatformShuntingCommand(GoToPlatformShuntingCommand _)
			{
			}

			public override IShuntingCommand Load()
			{
				return new GoToPlatformShuntingCommand();
			}
		}

		#endregion
	}
}
