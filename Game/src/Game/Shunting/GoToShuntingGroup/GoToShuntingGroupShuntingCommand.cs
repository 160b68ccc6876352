using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building.ShuntingTrack;
using Game.Context;
using Game.Railroad;

namespace Game.Shunting.GoToShuntingGroup
{
    /// <summary>
    /// Command for routing a train onto any track of a shunting group, or into the coach yard of a
    /// station.
    /// </summary>
    public class GoToShuntingGroupShuntingCommand : IShuntingCommand
    {
        public GoToShuntingGroupShuntingCommand(string shuntingGroup)
        {
            ShuntingGroup = shuntingGroup;
        }

        public GoToShuntingGroupShuntingCommand(Station coachYardStation)
        {
            CoachYardStation = coachYardStation;
        }

        /// <summary>
        /// The shunting group to go to; null when the command goes to a coach yard.
        /// </summary>
        public string ShuntingGroup { get; }

        /// <summary>
        /// The station whose coach yard is the target; null when the command goes to a shunting group.
        /// </summary>
        public Station CoachYardStation { get; }

        public bool TriggerNext => false;

        // A train sent into a coach yard is stabled there; from a shunting group it can go on.
        public bool ContinuationExpected => ShuntingGroup != null;

        private static IEnumerable<ShuntingTrack> ShuntingTracksOn(Node node)
        {
            return node is Track track
                ? track.TrackAccessoryContainers.Values.SelectMany(container => container.TrackAccessories.OfType<ShuntingTrack>())
                : Enumerable.Empty<ShuntingTrack>();
        }

        /// <summary>
        /// The shunting groups whose tracks can be reached from the signal, each with its shunting tracks.
        /// </summary>
        public static IEnumerable<IGrouping<string, ShuntingTrack>> ReachableShuntingGroups(Semaphore origin)
        {
            return Ctx.Deps.Interlocking.GetPossiblePaths(origin, false, true, false)
                .SelectMany(path => ShuntingTracksOn(path.Destination))
                .Where(shuntingTrack => shuntingTrack.ShuntingGroup != null)
                .Distinct()
                .GroupBy(shuntingTrack => shuntingTrack.ShuntingGroup);
        }

        public static IEnumerable<CoachYard> ReachableCoachYards(Semaphore origin)
        {
            return Ctx.Deps.Interlocking.GetPossiblePaths(origin, false, true, false)
                .Select(path => path.Destination)
                .OfType<CoachYard>()
                .Distinct();
        }

        private bool IsTarget(Node node)
        {
            if (ShuntingGroup != null)
            {
                return ShuntingTracksOn(node).Any(shuntingTrack => string.Equals(shuntingTrack.ShuntingGroup, ShuntingGroup, StringComparison.OrdinalIgnoreCase));
            }

            return node is CoachYard coachYard && coachYard.Station == CoachYardStation;
        }

        private Path FindPath(Semaphore executedOn, bool allowNonFreeNodes)
        {
            if (executedOn == null)
            {
                return null;
            }

            return Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, false, allowNonFreeNodes, false)
                .FirstOrDefault(path => IsTarget(path.Destination));
        }

        public Path Simulate(Semaphore executedOn, Train.Train train = null)
        {
            return FindPath(executedOn, true);
        }

        public bool Trigger(ref Train.Train train, Semaphore signal)
        {
            // A free track of the group is preferred; an occupied one is the fallback.
            Path path = FindPath(signal, false) ?? FindPath(signal, true);
            if (path == null)
            {
                return false;
            }

            return Ctx.Deps.RoutingController.CreatePath(signal, path.Destination, false) != null;
        }

        public bool ExecutionFinished(Train.Train train)
        {
            // Done once the train stands on a track of the group or in the coach yard.
            return Math.Abs(train.CurrentSpeed) < 0.01 && train.OccupiedNodes.Any(IsTarget);
        }

        public IShuntingCommand Clone()
        {
            return CoachYardStation != null
                ? new GoToShuntingGroupShuntingCommand(CoachYardStation)
                : new GoToShuntingGroupShuntingCommand(ShuntingGroup);
        }

        public IShuntingCommandPlaceable Placeable(Semaphore executedOn, Train.Train train)
        {
            // The marker sits on the target the simulated path ends on: a track of the group, or
            // the entry of the coach yard.
            Connection destination = Simulate(executedOn, train)?.Destination;
            Point visualizedOn = destination is CoachYard coachYard
                ? coachYard.Entry
                : ShuntingTracksOn(destination).FirstOrDefault(shuntingTrack => IsTarget(destination));
            return GoToShuntingGroupShuntingCommandPlaceable.Enqueued(this, executedOn, visualizedOn);
        }

        private bool Equals(GoToShuntingGroupShuntingCommand other)
        {
            return ShuntingGroup == other.ShuntingGroup && Equals(CoachYardStation, other.CoachYardStation);
        }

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

            return obj.GetType() == GetType() && Equals((GoToShuntingGroupShuntingCommand)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ShuntingGroup, CoachYardStation);
        }

        public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
        {
            return new SavedGoToShuntingGroupShuntingCommand(this);
        }

        [Serializable]
        public class SavedGoToShuntingGroupShuntingCommand : IShuntingCommand.SavedShuntingCommand
        {
            private readonly string shuntingGroup;

            private readonly SavedStationReference coachYardStation;

            private SavedGoToShuntingGroupShuntingCommand()
            {
            }

            public SavedGoToShuntingGroupShuntingCommand(GoToShuntingGroupShuntingCommand command)
            {
                shuntingGroup = command.ShuntingGroup;
                coachYardStation = new SavedStationReference(command.CoachYardStation);
            }

            public override IShuntingCommand Load()
            {
                Station station = coachYardStation?.Load();
                return station != null
                    ? new GoToShuntingGroupShuntingCommand(station)
                    : new GoToShuntingGroupShuntingCommand(shuntingGroup);
            }
        }
    }
}
