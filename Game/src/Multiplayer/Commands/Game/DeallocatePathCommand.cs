/*
 * Deletes the path allocated from a signal on each peer: the semaphore is sent as a model
 * reference, and Run passes it to the routing controller's DeletePathFromSemaphore.
 */
using Game.Railroad;
using Utils.Extensions;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("deallocatePath")]
public class DeallocatePathCommand : AbstractCommand
{
    public Semaphore Signal = null!;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteModelObjectRef(Signal);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Signal = reader.ReadModelObjectRef<Semaphore>()!;
    }

    public override void Run()
    {
        Context.Ctx.Deps.RoutingController.DeletePathFromSemaphore(Signal);
    }

    public override string ToString()
    {
        return $"DeallocatePathCommand signal={Signal.Name}";
    }
}
