/*
 * Server-only command with no payload: Run does nothing, and RunOnServer starts a coroutine that
 * sends the save to the requesting connection.
 */
using Game;
using Game.Context;
using Mirror;
using Utils.Extensions;
using Context = Game.Context;

namespace Multiplayer.Commands {
    [CommandName("requestSave")]
    public class RequestSaveCommand : AbstractCommand, IServerOnlyCommand {
        public override void NetworkSerialize(NetworkWriter writer) {
        }

        public override void NetworkDeserialize(NetworkReader reader) {
        }

        public override void Run() {
        }
        
        public void RunOnServer(NetworkConnectionToClient sender) {
            // The asynchronous SendSave is wrapped as an IEnumerator so that Unity's coroutine
            // runner can drive it.
            SceneController.Instance.StartCoroutine(Context.Ctx.Deps.NetworkServerController.SendSave(sender).AsIEnumerator());
        }
    }
}
