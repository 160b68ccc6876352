/*
 * Command with no payload that, when run, starts the scene loader coroutine and stops the client's
 * network simulation ahead of a map change.
 */
using Game;
using Game.Context;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Init {
    [CommandName("mapChange")]
    public class MapChangeInitializeCommand: AbstractCommand {
        public override void NetworkSerialize(NetworkWriter writer) {
        }

        public override void NetworkDeserialize(NetworkReader reader) {
        }

        public override void Run() {
            SceneController.Instance.StartCoroutine(SceneController.Instance.ShowLoader());
            Context.Ctx.Deps.NetworkClientController.StopNetworkSimulation();
        }
    }
}
