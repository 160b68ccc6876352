using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using System;
using Game.Building.ShuntingTrack;
using Game.Context;
using Game.Railroad;
using Game.Train;
using Utils;

namespace Game.Shunting.DetachLoco
{
	/// <summary>
	///     Command for detaching a <see cref="Locomotive" /> from it's <see cref="Train.Train" /> towards a specific <see cref="Semaphore" />.
	/// </summary>
	public class DetachLocoShuntingCommand : IShuntingCommand
	{
		public DetachLocoShuntingCommand(Semaphore detachTowards)
		{
			DetachTowards = detachTowards;
		}

		public Semaphore DetachTowards { get; private set; }

		/// <inheritdoc />
		public bool TriggerNext => true;

		/// <inheritdoc />
		public bool ContinuationExpected => true;

		/// <inheritdoc />
		public Path Simulate(Semaphore executedOn, Train.Train __ = null)
		{
			// A null start, DetachTowards itself, or a signal acting from the same node yields a
			// one-node path on that node.
			if (executedOn == null || executedOn == DetachTowards || executedOn.ActingFrom == DetachTowards.ActingFrom)
			{
				return new Path(null, DetachTowards.ActingFrom, new List<Node> { DetachTowards.ActingFrom }, DetachTowards);
			}

			// Otherwise an equivalent signal of the same shunting group is accepted the same way.
			Semaphore alternative = AlternativeElseNull(executedOn);
			if (alternative != null && (executedOn == alternative || executedOn.ActingFrom == alternative.ActingFrom))
			{
				return new Path(null, alternative.ActingFrom, new List<Node> { alternative.ActingFrom }, alternative);
			}

			return null;
		}

		/// <inheritdoc />
		public virtual bool Trigger(ref Train.Train train, Semaphore signal)
		{
			// A train can only be split if it consists of exactly 1 segment
			if (train.OccupiedNodes.Count > 1)
			{
				return false;
			}

			// If command is triggered on correct signal, split train (case 1)
			if (train.HeadsTowards == DetachTowards || train.HeadsTowards == AlternativeElseNull(train.HeadsTowards))
			{
				// Heading case: the locomotive must be the first vehicle.
				Locomotive locomotive = train.Vehicles.First() as Locomotive;
				if (locomotive != null)
				{
					// DetachTowards is overwritten with the signal actually used, so
					// ExecutionFinished, Equals and GetHashCode follow the new value.
					DetachTowards = train.HeadsTowards as Semaphore;
					// The train passed by ref is replaced with the one returned by the detach.
					train = Ctx.Deps.GameControllers.TrainController.DetachLocomotive(train, locomotive);
					return true;
				}
			}

			// If command is triggered on backwards case, split train (case 2)
			if (train.BacksFrom == DetachTowards || train.BacksFrom == AlternativeElseNull(train.BacksFrom))
			{
				// Backing case: the locomotive must be the last vehicle.
				Locomotive locomotive = train.Vehicles.Last() as Locomotive;
				if (locomotive != null)
				{
					DetachTowards = train.BacksFrom as Semaphore;
					train = Ctx.Deps.GameControllers.TrainController.DetachLocomotive(train, locomotive);
					return true;
				}
			}

			return false;
		}

		[Pure]
		public bool ExecutionFinished(Train.Train train)
		{
			// Finished only when at least one vehicle remains, all of them are locomotives, and
			// the train stands exactly still at DetachTowards.
			return train.Vehicles.OfType<Locomotive>().Any() && train.Vehicles.Count == train.Vehicles.OfType<Locomotive>().Count() && train.StoppingAt == DetachTowards && train.CurrentSpeed == 0;
		}

		/// <inheritdoc cref="IShuntingCommand.Clone"/>
		public IShuntingCommand Clone()
		{
			return new DetachLocoShuntingCommand(DetachTowards);
		}

		/// <inheritdoc cref="IShuntingCommand.Placeable"/>
		public IShuntingCommandPlaceable Placeable(Semaphore executedOn, Train.Train train)
		{
			return new DetachLocoShuntingCommandPlaceable(this, executedOn, IShuntingCommandPlaceable.EPhase.Enqueued);
		}

		/// <summary>
		///     Searches for another semaphore which is on the same SG as the detach semaphore and whose input path is disjunct to all shunting path inputs.
		/// </summary>
		/// <param name="candidate">Candidate to compare the disjointness to.</param>
		/// <returns>Alternative semaphore or <see langword="null" /> if none found.</returns>
		private Semaphore AlternativeElseNull(Point candidate)
		{
			// Define known alternatives to be detach semaphore
			if (candidate is not Semaphore alternative)
			{
				return null;
			}

			if (DetachTowards.ActingFrom is not INodeAccessoryHolder actingFrom)
			{
				return null;
			}

			// SingleOrDefault throws if the node carries more than one shunting track.
			ShuntingTrack currentShuntingGroup = actingFrom.TrackAccessoryContainers.SelectMany(c => c.TrackAccessories.OfType<ShuntingTrack>()).SingleOrDefault();
			if (currentShuntingGroup == null)
			{
				return null;
			}

			if (alternative.ActingFrom is not INodeAccessoryHolder alternativeActingFrom)
			{
				return null;
			}

			ShuntingTrack alternativeShuntingGroup = alternativeActingFrom.TrackAccessoryContainers.SelectMany(c => c.TrackAccessories.OfType<ShuntingTrack>()).SingleOrDefault();
			if (alternativeShuntingGroup == null)
			{
				return null;
			}

			if (currentShuntingGroup.ShuntingGroup != alternativeShuntingGroup.ShuntingGroup)
			{
				return null;
			} // alternative must be from the same shunting group

			// Compute the signal that we want to detach towards
			var detachTowardsNextSignals = Ctx.Deps.Interlocking.PossiblePaths[DetachTowards].Select(p => p.NextSemaphore).Where(ObjectUtils.NotNull).ToHashSet();

			// If any of the semaphores for which paths from the candidate exist is not among the detachTowardsNextSignals, disqualify candidate
			if (Ctx.Deps.Interlocking.PossiblePaths[candidate].Select(p => p.NextSemaphore).Where(ObjectUtils.NotNull).Any(semaphore => !detachTowardsNextSignals.Contains(semaphore)))
			{
				// The candidate qualifies only if every next signal reachable from it is also
				// reachable from DetachTowards. A candidate with no such paths passes.
				return null;
			}

			return alternative;
		}

		#region IEquatable implementation

		/// <inheritdoc cref="IEquatable{T}.Equals(IShuntingCommand?)"/>
		private bool Equals(DetachLocoShuntingCommand other)
		{
			return Equals(DetachTowards, other.DetachTowards);
		}

		/// <inheritdoc cref="Object.Equals(object)"/>
		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				// NOSONAR
				return false;
			} // NOSONAR

			if (ReferenceEquals(this, obj))
			{
				// NOSONAR
				return true; // NOSONAR
			} // NOSONAR

			return obj.GetType() == GetType() && Equals((DetachLocoShuntingCommand)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// A null DetachTowards hashes to 0.
			return DetachTowards?.GetHashCode() ?? 0;
		}

		#endregion

		public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
		{
			return new SavedDetachLocoShuntingCommand(this);
		}

		[Serializable]
		public class SavedDetachLocoShuntingCommand : IShuntingCommand.SavedShuntingCommand
		{
			private SavedDetachLocoShuntingCommand()
			{
			}

			public SavedDetachLocoShuntingCommand(DetachLocoShuntingCommand detachLocoShuntingCommand)
			{
				detachTowards = new SavedNodeNameReference(detachLocoShuntingCommand.DetachTowards);
			}

			private readonly SavedNodeNameReference detachTowards;

			public override IShuntingCommand Load()
			{
				// A reference that no longer resolves loads as a null command. A node that is not
				// a Semaphore makes the cast throw.
				Semaphore semaphore = (Semaphore)detachTowards.GetNode();
				if (semaphore == null)
				{
					return null;
				}

				return new DetachLocoShuntingCommand(semaphore);
			}
		}
	}
}
