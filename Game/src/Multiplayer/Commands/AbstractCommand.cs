/*
 * Base for networked commands: subclasses serialize their own payload and apply it in Run, while
 * Validate accepts and Negative does nothing unless overridden.
 */
using Game.Context;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands {
    public abstract class AbstractCommand: ICommand, INetworkSerializable {
        public RailRoutePlayer Commander { get; set; }
        
        /// <summary>
        /// Outside multiplayer, Commander is never read.
        /// </summary>
        protected bool IsLocalCommander => !Context.Ctx.Deps.NetworkClientController.IsMultiplayer() || Commander.isLocalPlayer;
        
        public abstract void NetworkSerialize(NetworkWriter writer);

        public abstract void NetworkDeserialize(NetworkReader reader);

        public abstract void Run();

        public virtual bool Validate() {
            return true;
        }

        public virtual void Negative() {
        }
    }
}
