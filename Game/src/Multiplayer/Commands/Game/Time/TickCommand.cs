/*
 * Network command that advances the simulation by one step. Run first hands the sent delta to the
 * time controller, then raises the network client's simulation tick by one.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Game.Time
{
    [CommandName("Tick")]
    public class TickCommand : AbstractCommand
    {
        /// <summary>
        /// Sent as one float, so every peer running the command applies this same delta rather than
        /// measuring its own.
        /// </summary>
        public float TimeDelta;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteFloat(TimeDelta);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            TimeDelta = reader.ReadFloat();
        }

        public override void Run()
        {
            Ctx.Deps.GameControllers.TimeController.SetTimeDelta(TimeDelta);
            Ctx.Deps.NetworkClientController.IncreaseSimulationTick();
        }
    }
}
