/*
 * Places a go-to-signal shunting command on the board and lists the signals it may target. The
 * base receives the signal the command's simulation stops at, or null when the simulation returns
 * null. The icon sits at the target signal's scaled grid point, pulled back 48 units (96 / 2)
 * against the signal's grid direction. Candidates from a signal come from the interlocking's
 * possible paths. Candidates from a platform come from its connection's semaphore end points and
 * have no origin signal.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Shunting.GoToSignal
{
    public class GoToSignalShuntingCommandPlaceable : ShuntingCommandPlaceable<GoToSignalShuntingCommand>
    {
        public override Vector3 PlacingPosition =>
            GameBoard.ScalePoint(ShuntingCommand.SignalToGoTo.GridPoint) -
            (Vector3)ShuntingCommand.SignalToGoTo.GridDirection.AsVector.normalized * 96 / 2f;

        public GoToSignalShuntingCommandPlaceable(
            GoToSignalShuntingCommand goToSignalShuntingCommand,
            Semaphore executedOn,
            IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued
        ) : base(
            goToSignalShuntingCommand, executedOn,
            goToSignalShuntingCommand.Simulate(executedOn)?.NextSemaphore,
            phase, "Assets/Prefabs/Placeables/Focus Views/Shunting/Go To Signal Shunting Command View.prefab"
        )
        {
        }

        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(Semaphore origin)
        {
            // A signal reached by several paths yields one candidate, since paths with no next
            // semaphore are dropped and the rest are passed through Distinct.
            return Ctx.Deps.Interlocking
                .GetPossiblePaths(origin, false, true, false)
                .Select(path => path.NextSemaphore)
                .Where(ObjectUtils.NotNull)
                .Distinct()
                .Select(signal => new GoToSignalShuntingCommandPlaceable(
                    new GoToSignalShuntingCommand(signal),
                    origin,
                    IShuntingCommandPlaceable.EPhase.Candidate
                ));
        }

        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(IPlatformConnection platform)
        {
            // The origin is null here, so the base constructor gets a null executedOn, and this is
            // also what Simulate is called with.
            return platform.PlatformConnection.EndPoints.OfType<Semaphore>().Select(signal =>
                new GoToSignalShuntingCommandPlaceable(
                    new GoToSignalShuntingCommand(signal),
                    null,
                    IShuntingCommandPlaceable.EPhase.Candidate
                ));
        }
    }
}
