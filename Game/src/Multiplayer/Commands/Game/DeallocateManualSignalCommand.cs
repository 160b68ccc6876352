/*
 * Releases a manually routed signal on each peer: the semaphore is sent as a model reference, and
 * Run hands it to the manual routing controller's DeallocateSemaphore.
 */
using Game.Railroad;
using Utils.Extensions;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("deallocateManualSignal")]
public class DeallocateManualSignalCommand : AbstractCommand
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
        Context.Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(Signal);
    }

    public override string ToString()
    {
        return $"DeallocateManualSignalCommand signal={Signal.Name}";
    }
}
