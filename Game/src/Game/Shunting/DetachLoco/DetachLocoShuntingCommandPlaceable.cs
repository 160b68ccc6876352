/*
 * Builds board placeables for a detach-loco shunting command and lists where one can be offered.
 * The marker sits beside the signal the command detaches towards, shifted along that signal's grid
 * direction. Candidates come from two sources: every semaphore acting from a given platform
 * connection, with no executing semaphore, or the signal ahead of a train plus, when it guards the
 * same block, the signal behind. Neither source offers anything until the LocoCoupling research is
 * done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Board;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Shunting.DetachLoco
{
    public class DetachLocoShuntingCommandPlaceable : ShuntingCommandPlaceable<DetachLocoShuntingCommand>
    {
        public override Vector3 PlacingPosition
        {
            get
            {
                // The direction is normalized and scaled by 96 / 2, so the marker sits 48 units
                // from the signal's scaled point at height 0; a direction of (1, 0) gives an
                // offset of (48, 0).
                return GameBoard.ScalePoint(ShuntingCommand.DetachTowards.GridPoint, 0f) + (Vector3)(ShuntingCommand.DetachTowards.GridDirection.AsVector.normalized * 96f / 2);
            }
        }

        /// <summary>
        /// The next signal comes from simulating the command from the executing semaphore; if the
        /// simulation returns null, the next signal is null.
        /// </summary>
        public DetachLocoShuntingCommandPlaceable(DetachLocoShuntingCommand detachLocoShuntingCommand, Semaphore executedOn,
            IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued)
            : base(detachLocoShuntingCommand, executedOn, detachLocoShuntingCommand.Simulate(executedOn)?.NextSemaphore, phase, "Assets/Prefabs/Shunting/Detach Loco Shunting Command View.prefab")
        {
        }


        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(IPlatformConnection platform)
        {
            // This overload is not an iterator, so the research check runs at call time and an
            // empty array is returned.
            if (!Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.LocoCoupling)) return Array.Empty<IShuntingCommandPlaceable>();

            // Select is lazy, so each enumeration builds new placeables.
            return platform.PlatformConnection.EndPoints
                .OfType<Semaphore>()
                .Where(signal => signal.ActingFrom == platform)
                .Select(signal => new DetachLocoShuntingCommandPlaceable(
                    new DetachLocoShuntingCommand(signal),
                    null,
                    IShuntingCommandPlaceable.EPhase.Candidate)
                );
        }

        /// <summary>
        /// Being an iterator, none of these checks run until the caller starts enumerating.
        /// </summary>
        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(Semaphore signalAhead, ShuntingQueue queue, Train.Train train)
        {
            if (!Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.LocoCoupling)) yield break;

            // Only one detach command is offered per queue.
            if (queue.Queue.OfType<DetachLocoShuntingCommand>().Any()) yield break;
            // A null train makes the left side null, which is not equal to 0, so a null train
            // passes this check; a train with no locomotives yields nothing.
            if (train?.Vehicles.OfType<Locomotive>().Count() == 0) yield break;
            // A train made only of locomotives yields nothing.
            if (train != null && train.Vehicles.Count == train.Vehicles.OfType<Locomotive>().Count()) yield break;

            //Skip signals acting from auto blocks
            if (signalAhead.ActingFrom is AutoBlock) yield break;

            yield return new DetachLocoShuntingCommandPlaceable(
                new DetachLocoShuntingCommand(signalAhead),
                signalAhead,
                IShuntingCommandPlaceable.EPhase.Candidate
            );

            // The other end point of the block that the signal ahead acts from is offered too, but
            // only when it is a semaphore acting from that same block, so at most two candidates
            // come out.
            if (signalAhead.ActingFrom.OppositePoint(signalAhead) is Semaphore { ActingFrom: var onCurrentSemaphore} signalBehind
                && onCurrentSemaphore == signalAhead.ActingFrom)
            {
                yield return new DetachLocoShuntingCommandPlaceable(
                    new DetachLocoShuntingCommand(signalBehind),
                    signalBehind,
                    IShuntingCommandPlaceable.EPhase.Candidate
                );
            }
        }

    }
}
