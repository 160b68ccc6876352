/*
 * Network command that sets or clears the time controller's speed constraint. The nullable int
 * helpers carry a null value through serialization unchanged, and Run assigns whatever arrives,
 * null included.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Game.Time
{
    [CommandName("setTimeSpeedConstraint")]
    public class SetTimeSpeedConstraintCommand : AbstractCommand
    {
        /// <summary>
        /// Null is a valid value here. It travels as null and is assigned as null.
        /// </summary>
        public int? Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteIntNullable(Value);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Value = reader.ReadIntNullable();
        }

        public override void Run()
        {
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = Value;
        }

        public override string ToString()
        {
            return $"{nameof(SetTimeSpeedConstraintCommand)} value={Value}";
        }
    }
}
