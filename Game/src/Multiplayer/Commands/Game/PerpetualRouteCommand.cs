/*
 * Turns on a signal's perpetual routing circuit. When a route is already set, it also records the
 * given connection as the perpetual auto-route target.
 */
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("perpetualRouteCommand")]
    public class PerpetualRouteCommand : AbstractCommand
    {
        public Semaphore Semaphore;
        public Connection Connection;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Semaphore);
            writer.WriteModelObjectRef(Connection);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Semaphore = reader.ReadModelObjectRef<Semaphore>();
            Connection = reader.ReadModelObjectRef<Connection>();
        }

        public override bool Validate()
        {
            // Semaphores that the construction gate reports as not operational are rejected.
            if (!global::Game.Building.ConstructionGate.IsOperational(Semaphore))
            {
                return false;
            }

            var state = Semaphore.AllocationState;
            // Any allocation state other than Occupied or Shunting is accepted.
            return state != Node.State.Occupied && state != Node.State.Shunting;
        }

        public override void Run()
        {
            Semaphore.PerpetualCircuit.Executing = true;
            // Executing is always set, but the target connection is stored only if the signal
            // currently has a route set.
            if (Semaphore.CurrentRouteTo != null)
            {
                Semaphore.PerpetualAutoRouteTo = Connection;
            }
        }
    }
}
