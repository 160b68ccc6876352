/*
 * Places a reverse shunting command on the board. The next signal is taken from simulating the
 * reversal from the signal it runs on. A candidate is offered only when that simulation returns a
 * result. Its drawn path is the single node the signal acts from.
 */
using System.Collections.Generic;
using Game.Railroad;

namespace Game.Shunting.Reverse
{
    public class ReverseShuntingCommandPlaceable : ShuntingCommandPlaceable<ReverseShuntingCommand>
    {
        public ReverseShuntingCommandPlaceable(ReverseShuntingCommand reverseShuntingCommand,
            Semaphore executedOn, IShuntingCommandPlaceable.EPhase phase = IShuntingCommandPlaceable.EPhase.Enqueued)
            : base(
                reverseShuntingCommand, executedOn,
                reverseShuntingCommand.Simulate(executedOn)?.NextSemaphore,
                phase, "Assets/Prefabs/Placeables/Focus Views/Shunting/Reverse Shunting Command View.prefab"
            )
        {
        }

        public static IEnumerable<IShuntingCommandPlaceable> CandidatesFrom(Semaphore origin)
        {
            ReverseShuntingCommand command = new ReverseShuntingCommand();
            // A null simulation means reversing from this origin gives no result, so no candidate
            // is yielded.
            if (command.Simulate(origin) == null) yield break;

            yield return new ReverseShuntingCommandPlaceable(command, origin, IShuntingCommandPlaceable.EPhase.Candidate);
        }

        public override List<Node> GetVisualizationPath()
        {
            return new List<Node> { ExecutedOn.ActingFrom };
        }
    }
}
