/*
 * Stops a semaphore's perpetual circuit on each peer: the semaphore travels as a model reference,
 * and Run clears the circuit's Executing flag and any auto-route target on the circuit's
 * semaphore.
 */
using Game.Railroad;
using Utils.Extensions;
using Mirror;

namespace Multiplayer.Commands.Game;

[CommandName("cancelPerpetualCommand")]
public class CancelPerpetualCommand : AbstractCommand
{
    public Semaphore Semaphore = null!;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteModelObjectRef(Semaphore);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Semaphore = reader.ReadModelObjectRef<Semaphore>()!;
    }

    public override void Run()
    {
        Semaphore.PerpetualCircuit.Executing = false;
        if (Semaphore.PerpetualCircuit.Semaphore.PerpetualAutoRouteTo != null)
        {
            Semaphore.PerpetualCircuit.Semaphore.PerpetualAutoRouteTo = null;
        }
    }
}
