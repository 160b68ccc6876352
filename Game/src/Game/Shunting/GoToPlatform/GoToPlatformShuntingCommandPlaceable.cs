/*
 * Places a go-to-platform shunting command on the board: where its marker sits, which route is
 * drawn, which candidate is offered and which tracks light up on hover. The platform is either
 * given to the constructor or taken from the destination of the found path. platformExplicit
 * records which of these happened, and that choice sets the highlight mode. Highlight placeables
 * made in OnHighlight stay in a list until the highlight ends or the placeable is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Board;
using Game.FocusViews.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Shunting.GoToPlatform
{
    public class GoToPlatformShuntingCommandPlaceable : ShuntingCommandPlaceable<GoToPlatformShuntingCommand>
    {
        /// <summary>
        /// Set by the private constructor and, if still null, filled from the path destination in
        /// the path-finding constructor.
        /// </summary>
        private readonly Platform platform;
        /// <summary>
        /// True only when a non-null platform was passed in; a platform found from the path leaves
        /// it false.
        /// </summary>
        private bool platformExplicit;

        public override Vector3 PlacingPosition
        {
            get
            {
                // Without a platform the marker goes on the executing semaphore at height 0, or at
                // the origin if that semaphore is null too.
                if (platform == null)
                {
                    return GameBoard.ScalePoint(ExecutedOn?.GridPoint ?? Vector2.zero, .0f);
                }

                return GameBoard.ScalePoint(platform.GridPoint, .5f);
            }
        }

        /// <summary>
        /// Chains to the private constructor with no next signal, then routes to the platform's
        /// track, picked by its StationNumber, and takes the next signal from that path.
        /// </summary>
        public GoToPlatformShuntingCommandPlaceable(GoToPlatformShuntingCommand goToPlatformShuntingCommand, Semaphore executedOn, Platform platform, Station station,
            IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued)
            : this(goToPlatformShuntingCommand, executedOn, platform, (Semaphore)null, phase)
        {
            Path path = GoToPlatformShuntingCommand.FindPath(executedOn, platform?.Station.Tracks[platform.StationNumber], station, true);
            NextSignal = path?.NextSemaphore;

            // Fills the platform only when none was given, so platformExplicit stays false.
            if (this.platform == null) this.platform = (path?.Destination as IPlatformConnection)?.Platform;
        }

        /// <summary>
        /// Passes null platform and station into the path-finding constructor, so the platform can
        /// only come from the path destination.
        /// </summary>
        public GoToPlatformShuntingCommandPlaceable(GoToPlatformShuntingCommand goToPlatformShuntingCommand, Semaphore executedOn,
            IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued)
            : this(goToPlatformShuntingCommand, executedOn, (Platform)null, (Station)null, phase)
        {
        }


        private GoToPlatformShuntingCommandPlaceable(GoToPlatformShuntingCommand goToPlatformShuntingCommand, Semaphore executedOn, Platform platform, Semaphore nextSignal,
            IShuntingCommandPlaceable.EPhase phase)
            : base(goToPlatformShuntingCommand, executedOn, nextSignal, phase, "Assets/Prefabs/Shunting/Go To Platform Shunting Command View.prefab")
        {
            this.platform = platform;
            platformExplicit = platform != null;
        }

        public override List<Node> GetVisualizationPath()
        {
            // With no executing semaphore there is no route to draw.
            if (ExecutedOn == null) return new List<Node>();

            // The path is recomputed on every call, with the station taken from the platform
            // itself.
            var path = GoToPlatformShuntingCommand.FindPath(ExecutedOn, platform?.Station.Tracks[platform.StationNumber], platform?.Station, true);
            if (path == null)
            {
                Debug.Log("Visualization path from "+ExecutedOn?.Name+" to "+NextSignal?.Name+" could not be found");
                // An empty list instead of null means callers draw nothing.
                return new List<Node>();
            }

            return path.Route;
        }

        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(Semaphore origin, ShuntingQueue queue, Train.Train train)
        {
            // A queued detach blocks this command unless an attach is also queued.
            if (queue.Queue.OfType<DetachLoco.DetachLocoShuntingCommand>().Any() && !queue.Queue.OfType<AttachLoco.AttachLocoShuntingCommand>().Any())
            {
                yield break;
            }

            // A train with a non-null DetachmentOf is offered nothing.
            if (train?.DetachmentOf != null)
            {
                yield break;
            }

            // The target comes from the train's station visit; a null train or visit passes null
            // platform and station to FindPath.
            StationVisit visit = GoToPlatformShuntingCommand.StationVisit(train);
            var path = GoToPlatformShuntingCommand.FindPath(origin, visit?.Platform, visit?.Station, true);
            if (path == null)
            {
                yield break;
            }

            // Uses the private constructor so the already found next semaphore is reused rather
            // than searched again.
            yield return new GoToPlatformShuntingCommandPlaceable(new GoToPlatformShuntingCommand(), 
                origin,
                ((IPlatformConnection)path.Destination).Platform, 
                path.NextSemaphore,
                IShuntingCommandPlaceable.EPhase.Candidate);

        }

        /// <summary>
        /// Owned by this placeable; entries are destroyed and removed only by
        /// ClearHighlightedTracks.
        /// </summary>
        private readonly List<TrackPathPlaceable> highlightedTracks = new();

        public override void OnHighlight()
        {
            base.OnHighlight();
            // A given platform lights up only its own connection, placed at the marker; otherwise
            // every reachable destination assigned as a platform lights up at its board node.
            if (platformExplicit)
            {
                var trackHighlight = new TrackPathPlaceable(new List<Node>() { platform.Connection.PlatformConnection }, 70, 10f);
                highlightedTracks.Add(trackHighlight);
                Ctx.Deps.PlaceableController.PlaceCoroutine(trackHighlight, PlacingPosition);
            }
            else
            {
                foreach (var path in Ctx.Deps.Interlocking.GetPossiblePaths(ExecutedOn, false))
                {
                    if (path.Destination is not IPlatformConnection { IsAssignedAsPlatform: true } platformConnection)
                        continue;

                    var trackHighlight = new TrackPathPlaceable(new List<Node>() { path.Destination.BoardNode.Node }, 70, 10f);
                    highlightedTracks.Add(trackHighlight);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(trackHighlight, path.Destination.BoardNode.Position);
                }
            }
        }

        private void ClearHighlightedTracks()
        {
            foreach (var highlightedTrack in highlightedTracks)
            {
                highlightedTrack.Destroy();
            }

            // Clearing after destroying stops a later call from destroying the same placeables
            // again.
            highlightedTracks.Clear();
        }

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
