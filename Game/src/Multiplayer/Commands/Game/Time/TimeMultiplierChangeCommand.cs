/*
 * Network command that carries one float time multiplier and, when run, passes it to the time
 * controller's SetMultiplier.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Game.Time
{
    [CommandName("timeMultiplierChange")]
    public class TimeMultiplierChangeCommand : AbstractCommand
    {
        /// <summary>
        /// No range check is made here, so whatever float was sent, zero or negative included,
        /// reaches SetMultiplier as is.
        /// </summary>
        public float Multiplier;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteFloat(Multiplier);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Multiplier = reader.ReadFloat();
        }

        public override void Run()
        {
            Ctx.Deps.GameControllers.TimeController.SetMultiplier(Multiplier);
        }

        public override string ToString()
        {
            return $"{nameof(TimeMultiplierChangeCommand)}  multiplier={Multiplier}";
        }
    }
}
