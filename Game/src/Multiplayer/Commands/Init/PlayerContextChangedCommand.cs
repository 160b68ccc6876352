/*
 * Switches the issuing player's context, clears their construction builder when the new context is
 * not construction, and announces the change through the event manager.
 */
using Game.Context;
using Mirror;

namespace Multiplayer.Commands.Init {
    [CommandName("playerContextChanged")]
    public class PlayerContextChangedCommand : AbstractCommand {
        public PlayerContext Context;

        public override void NetworkSerialize(NetworkWriter writer) {
            // Only the low byte of the context value is sent.
            writer.WriteByte((byte)Context);
        }

        public override void NetworkDeserialize(NetworkReader reader) {
            Context = (PlayerContext)reader.ReadByte();
        }

        public override bool Validate() {
            // Run dereferences Commander, so a command without one is refused.
            return Commander != null;
        }

        public override void Run() {
            Commander.PlayerContext = Context;
            if (Context != PlayerContext.Construction) {
                global::Game.Context.Ctx.Deps.ConstructionController.ClearBuilder(Commander);
            }
            global::Game.Context.Ctx.Deps.EventManager.TriggerMultiplayerContextChanged(Commander);
        }

        public override string ToString() {
            return $"{nameof(PlayerContextChangedCommand)} context={Context}";
        }
    }
}
