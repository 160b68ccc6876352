/*
 * Places a go-to-shunting-group command on the board and lists the candidates reachable from a
 * semaphore. One candidate is made for each reachable shunting group, shown at the first point of
 * its grouping, and one for each reachable coach yard, shown at its entry. That point sets the
 * marker position and, when it is a shunting track, the tracks highlighted on hover. Highlight
 * placeables are kept in a list and destroyed when the highlight ends or the placeable is
 * destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Building.ShuntingTrack;
using Game.Context;
using Game.Board;
using Game.FocusViews.Placeables;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.Shunting.GoToShuntingGroup
{
    public class GoToShuntingGroupShuntingCommandPlaceable : ShuntingCommandPlaceable<GoToShuntingGroupShuntingCommand>
    {
        /// <summary>
        /// Point the marker is drawn on; when null, the base class position is used.
        /// </summary>
        private readonly Point visualizedOn;


        public override Vector3 PlacingPosition
        {
            get
            {
                if (visualizedOn == null) return base.PlacingPosition;

                return GameBoard.ScalePoint(visualizedOn.GridPoint, .5f);
            }
        }

        /// <summary>
        /// The next signal comes from simulating the command from the executing semaphore. The
        /// constructor is private, so enqueued instances go through Enqueued and candidates through
        /// CandidatesFrom.
        /// </summary>
        private GoToShuntingGroupShuntingCommandPlaceable(GoToShuntingGroupShuntingCommand goToShuntingGroupShuntingCommand, Semaphore executedOn, Point visualizedOn, IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued)
            : base(goToShuntingGroupShuntingCommand, executedOn, goToShuntingGroupShuntingCommand.Simulate(executedOn)?.NextSemaphore, phase, "Assets/Prefabs/Shunting/Go To Shunting Group Shunting Command View.prefab")
        {
            this.visualizedOn = visualizedOn;
        }

        /// <summary>
        /// Creates an instance in the default Enqueued phase.
        /// </summary>
        public static GoToShuntingGroupShuntingCommandPlaceable Enqueued(GoToShuntingGroupShuntingCommand command, Semaphore executedOn, Point visualizedOn)
        {
            return new GoToShuntingGroupShuntingCommandPlaceable(command, executedOn, visualizedOn);
        }

        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(Semaphore origin)
        {
            // Each grouping's key names the group, and its first element, cast to Point, is where
            // the marker is shown; coach yards are appended after all groups.
            return GoToShuntingGroupShuntingCommand.ReachableShuntingGroups(origin)
                .Select(grouping => new GoToShuntingGroupShuntingCommandPlaceable(
                    new GoToShuntingGroupShuntingCommand(grouping.Key),
                    origin,
                    (Point)grouping.First(),
                    IShuntingCommandPlaceable.EPhase.Candidate)

                )
                .Concat(GoToShuntingGroupShuntingCommand.ReachableCoachYards(origin)
                    .Select(coachYard => new GoToShuntingGroupShuntingCommandPlaceable(
                        new GoToShuntingGroupShuntingCommand(coachYard.Station),
                        origin,
                        coachYard.Entry,
                        IShuntingCommandPlaceable.EPhase.Candidate)
                    )
                );
        }

        private readonly List<TrackPathPlaceable> highlightedTracks = new();

        public override void OnHighlight()
        {
            base.OnHighlight();
            // Only a ShuntingTrack point names a group to highlight; a coach yard entry or a
            // null point highlights no tracks.
            if (visualizedOn is not ShuntingTrack visualizedTrack) return;
            var shuntingGroup = visualizedTrack.ShuntingGroup;
            // Walks every possible path from the executing semaphore and lights up each
            // destination track that has a shunting track of the same group in any of its
            // accessory containers.
            foreach (var path in Ctx.Deps.Interlocking.GetPossiblePaths(ExecutedOn, false))
            {
                if (path.Destination is not Track track)
                    continue;
                if (track.TrackAccessoryContainers.Values.Any(container => container.TrackAccessories.OfType<ShuntingTrack>().Any(shuntingTrack => shuntingTrack.ShuntingGroup == shuntingGroup)))
                {
                    var trackHighlight = new TrackPathPlaceable(new List<Node>() { track.BoardTrack.Node }, 70, 10f);
                    highlightedTracks.Add(trackHighlight);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(trackHighlight, track.BoardNode.Position);
                }
            }
        }

        private void ClearHighlightedTracks()
        {
            foreach (var highlightedTrack in highlightedTracks)
            {
                highlightedTrack.Destroy();
            }

            // Emptying the list means a second call destroys nothing twice.
            highlightedTracks.Clear();
        }

        /// <summary>
        /// Highlights must be removed both when hovering stops and on Destroy, since either can end
        /// the placeable's display.
        /// </summary>
        public override void OnHighlightEnd()
        {
            base.OnHighlightEnd();
            ClearHighlightedTracks();
        }

        public override void Destroy()
        {
            base.Destroy();
            ClearHighlightedTracks();
        }
    }
}
