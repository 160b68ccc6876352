/*
 * Assigns a contract to a named time window, or clears it. An empty or null uuid means no window,
 * and both Validate and Run turn it into null the same way. Validate refuses unchanged values and
 * uuids the controller does not know. Run then cancels pending instances that fall outside the new
 * window before raising the modification event.
 */
using Game.Context;
using Game.Contract;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to schedule next instance of the contract in a specific time window.
    /// </summary>
    [CommandName("setContractWindow")]
    public class SetContractWindowCommand : AbstractCommand
    {
        public Contract Contract;
        public string WindowUuid;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractReference(Contract);
            writer.WriteString(WindowUuid);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Contract = reader.ReadContractReference();
            WindowUuid = reader.ReadString();
        }

        public override bool Validate()
        {
            if (Contract == null) {
                return false;
            }

            string newWindow = string.IsNullOrEmpty(WindowUuid) ? null : WindowUuid;
            if (Contract.WindowUuid == newWindow) {
                return false;
            }

            // Clearing the window is always valid; a non-empty uuid must resolve to a known
            // window.
            return newWindow == null || Ctx.Deps.ContractController.GetWindow(newWindow) != null;
        }

        public override void Run()
        {
            string newWindow = string.IsNullOrEmpty(WindowUuid) ? null : WindowUuid;
            Contract.WindowUuid = newWindow;
            Ctx.Deps.ContractController.CancelPendingInstancesOutsideWindow(Contract);
            Ctx.Deps.EventManager.TriggerContractModified(Contract);
        }
    }
}
