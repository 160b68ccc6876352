/*
 * Decides where an attach-locomotive shunting command is drawn and which attach commands a signal
 * may offer. CandidatesFrom is a lazy iterator that yields nothing unless loco coupling is
 * researched, no attach command is already queued and the signal is not acting from an AutoBlock.
 * With a train, it offers one candidate per possible path whose destination holds a train reached
 * along that path. If a detach command is queued, it then offers attaching at the connection that
 * detach leaves towards.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Game.Shunting.DetachLoco;
using Game.Context;
using Game.Train;
using Game.Railroad;

namespace Game.Shunting.AttachLoco
{
    public partial class AttachLocoShuntingCommandPlaceable : ShuntingCommandPlaceable<AttachLocoShuntingCommand>
    {
        /// <summary>
        /// Uses the target train's head connection, else AttachOn. With no train, this is the
        /// bending line's midpoint from its first grid point. With a train, it is HeadPosition
        /// along the line from the point opposite HeadsTowards. Non-bending or discontinuous heads
        /// give Vector3.zero.
        /// </summary>
        public override Vector3 PlacingPosition => (ShuntingCommand.AttachTo?.Head ?? ShuntingCommand.AttachOn) is IBendingConnection bconn
            ? ShuntingCommand.AttachTo == null
                ? bconn.BendingLine.GetWorldPositionEnRoute(bconn.BendingGridPoints[0], bconn.BendingLine.Length / 2)
                : ShuntingCommand.AttachTo.Head.Discontinuity
                ? Vector3.zero
                : bconn.BendingLine.GetWorldPositionEnRoute(ShuntingCommand.AttachTo.Head.OppositePoint(ShuntingCommand.AttachTo.HeadsTowards).GridPoint, ShuntingCommand.AttachTo.HeadPosition)
            : Vector3.zero;

        public AttachLocoShuntingCommandPlaceable(AttachLocoShuntingCommand attachLocoShuntingCommand, Semaphore executedOn,
            IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued, Semaphore nextSignal = null)
            : base(attachLocoShuntingCommand, executedOn, nextSignal, phase, "Assets/Prefabs/Shunting/Attach Loco Shunting Command View.prefab")
        {
        }

        public static new IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(Semaphore signalAhead, ShuntingQueue queue, Train.Train? train)
        {
            if (!Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.LocoCoupling))
            {
                yield break;
            }

            if (queue.Queue.OfType<AttachLocoShuntingCommand>().Any())
            {
                yield break;
            }

            if (signalAhead.ActingFrom is AutoBlock)
            {
                yield break;
            }

            if (train != null)
            {
                // With no detach queued, the train must be all locomotives. For example, 2 locos
                // plus 1 coach gives 2 ≠ 3, and yield break ends the whole enumeration, including
                // the detach-based candidate below.
                if (!queue.Queue.OfType<DetachLocoShuntingCommand>().Any() && train.Vehicles.OfType<Locomotive>().Count() != train.Vehicles.Count)
                {
                    /* Not detachable */
                    yield break;
                }

                foreach (var candidatePath in Ctx.Deps.Interlocking.GetPossiblePaths(signalAhead, true, true, false))
                {
                    var candidateConn = candidatePath.Destination;
                    // Yards, sinks and tunnels never hold an attachable train.
                    if (candidateConn is CoachYard || candidateConn is Sink || candidateConn is Tunnel)
                    {
                        continue;
                    }

                    // The first train whose HeadsTowards then Head, or BacksFrom then Tail, appear
                    // in sequence on the path.
                    var candidateTrain = candidatePath.Destination.Trains.FirstOrDefault(t => candidatePath.ContainsInSequence(t.HeadsTowards, t.Head) || candidatePath.ContainsInSequence(t.BacksFrom, t.Tail));
                    if (candidateTrain != null)
                    {
                        yield return new AttachLocoShuntingCommandPlaceable(new AttachLocoShuntingCommand(candidateTrain), signalAhead, IShuntingCommandPlaceable.EPhase.Candidate);
                    }
                }
            }

            // Reached even after yielding path candidates, so both kinds can be offered together.
            if (!queue.Queue.OfType<DetachLocoShuntingCommand>().Any())
            {
                yield break;
            }

            // Only the first queued detach command counts.
            var connectionToAttach = queue.Queue.OfType<DetachLocoShuntingCommand>().First().DetachTowards.ActingFrom;

            // A train already standing at that connection is not offered an attach there.
            if (train != null && connectionToAttach.Trains.Contains(train))
            {
                yield break;
            }

            var path = Ctx.Deps.Interlocking.GetPathFrom(signalAhead, connectionToAttach, true);

            if (path == null)
            {
                yield break;
            }

            var dest = path.Destination;
            if (dest is CoachYard || dest is Sink)
            {
                yield break;
            }

            if (dest is Tunnel)
            {
                yield break;
            }

            // Passes the path's next semaphore as nextSignal.
            yield return new AttachLocoShuntingCommandPlaceable(new AttachLocoShuntingCommand(connectionToAttach), signalAhead, IShuntingCommandPlaceable.EPhase.Candidate, path.NextSemaphore);
        }
    }
}
