/*
 * Network command that asks the manual routing controller to allocate one semaphore, sending the
 * signal as a model object reference rather than its contents.
 */
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;
using Context = Game.Context;

namespace Multiplayer.Commands.Game {
    [CommandName("allocateManualSignal")]
    public class AllocateManualSignalCommand: AbstractCommand {
        public Semaphore Signal;
        

        public override void NetworkSerialize(NetworkWriter writer) {
            writer.WriteModelObjectRef(Signal, null);
        }

        public override void NetworkDeserialize(NetworkReader reader) {
            Signal = reader.ReadModelObjectRef<Semaphore>();
        }

        public override void Run() {
            Context.Ctx.Deps.GameControllers.ManualRoutingController.AllocateSemaphore(Signal);
        }

        public override string ToString() {
            // Reads Signal.Name, so Signal must be non-null.
            return $"AllocateManualSignalCommand signal={Signal.Name}";
        }
    }
}
