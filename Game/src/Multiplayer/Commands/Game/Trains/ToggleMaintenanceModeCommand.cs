/*
 * Network command that switches a service loco's maintenance mode and keeps shunting allocation
 * consistent on the connections it occupies. Run sets the flag and redraws the vehicles if the
 * train is on the board. It then walks every occupied node that is a Connection. Switching on puts
 * the connection into breakdown shunting when another train stands there. Switching off returns a
 * Shunting connection to Occupied unless something on it still needs shunting.
 */
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Trains
{
    [CommandName("toggleMaintenanceMode")]
    public class ToggleMaintenanceModeCommand : AbstractCommand
    {
        public Train Train;
        public bool State;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
            writer.WriteBool(State);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
            State = reader.ReadBool();
        }

        public override bool Validate()
        {
            return Train != null && Train.IsServiceLoco;
        }

        public override void Run()
        {
            Train.MaintenanceMode = State;
            Train.BoardTrain?.RedrawVehicles();

            // Sync Shunting allocation on every connection the train occupies.
            foreach (var node in Train.OccupiedNodes)
            {
                if (node is not Connection connection)
                    continue;

                if (State)
                {
                    // Enter shunting when another train stands still on this connection.
                    if (connection.Trains.Any(t => t != Train && t.CurrentSpeed == 0f && t.TargetSpeed == 0f))
                    {
                        // A train counts as standing only when both its current and target speed
                        // are exactly zero, so one that is still slowing down does not trigger
                        // shunting.
                        connection.EnterBreakdownShunting();
                    }
                }
                else
                {
                    // Keep shunting while a broken-down train or another service loco
                    // in maintenance mode is still on this connection.
                    var blocked = connection.Trains.Any(t =>
                        t.IsBrokenDown || (t.IsServiceLoco && t.MaintenanceMode && t != Train));

                    // Any broken-down train blocks, this one included, but a maintenance-mode
                    // service loco blocks only if it is another train. Only a connection currently
                    // in Shunting is changed.
                    if (!blocked && connection.AllocationState == Node.State.Shunting)
                    {
                        // Tracks also run UpdateShunting after the state change. A connection that
                        // is not a Track only has its state set.
                        connection.AllocationState = Node.State.Occupied;
                        (connection as Track)?.UpdateShunting();
                    }
                }
            }
        }

        public override string ToString()
        {
            return $"{nameof(ToggleMaintenanceModeCommand)} train={Train.ReportingNumber} state={State}";
        }
    }
}
