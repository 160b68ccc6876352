/*
 * Carries one bool across the network and, when run, writes it straight to the shared time
 * controller's Stopped flag on that peer.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Game.Time
{
    /// <summary>
    /// Pauses or resumes game time on every peer.
    /// </summary>
    [CommandName("stopTime")]
    public class StopTimeCommand : AbstractCommand
    {
        public bool Stop;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteBool(Stop);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            // Reads the single bool that NetworkSerialize writes, so the two methods must stay in
            // step.
            Stop = reader.ReadBool();
        }

        public override void Run()
        {
            Ctx.Deps.GameControllers.TimeController.Stopped = Stop;
        }
    }
}
