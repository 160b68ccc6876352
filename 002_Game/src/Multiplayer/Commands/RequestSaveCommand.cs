using Game;
using Game.Context;
using Game.Storage;
using Model;
using Mirror;
using Utils.Extensions;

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
            SceneController.Instance.StartCoroutine(Context.Ctx.Deps.NetworkServerController.SendSave(sender).AsIEnumerator());
        }
    }
}
