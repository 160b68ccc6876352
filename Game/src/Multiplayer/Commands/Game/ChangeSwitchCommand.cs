/*
 * Sets which two connections a switch joins, replicated by writing the switch and both connections
 * as model references in a fixed order. Validate requires the switch to be switchable and both
 * connections to be present and operational. Negative instead calls Locked on the switch's board
 * representation.
 */
using Game.Railroad;
using Utils.Extensions;
using Mirror;

namespace Multiplayer.Commands.Game;

[CommandName("changeSwitch")]
public class ChangeSwitchCommand : AbstractCommand
{
    public Switch Switch = null!;
    public Connection Connection1 = null!;
    public Connection Connection2 = null!;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteModelObjectRef(Switch);
        writer.WriteModelObjectRef(Connection1);
        writer.WriteModelObjectRef(Connection2);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Switch = reader.ReadModelObjectRef<Switch>()!;
        Connection1 = reader.ReadModelObjectRef<Connection>()!;
        Connection2 = reader.ReadModelObjectRef<Connection>()!;
    }

    public override bool Validate()
    {
        // ReadModelObjectRef yields nullable references, which are forced with ! on read, so both
        // connections are null-checked here before their operational state is queried.
        return Switch.CanBeSwitched() && Connection1 != null && Connection2 != null && global::Game.Building.ConstructionGate.IsOperational(Connection1) && global::Game.Building.ConstructionGate.IsOperational(Connection2);
    }

    public override void Run()
    {
        Switch.SetConnected(Connection1, Connection2);
    }

    public override void Negative()
    {
        Switch.BoardSwitch.Locked();
    }

    public override string ToString()
    {
        return "ChangeSwitchCommand switch=" + Switch.Name + " connection1=" + Connection1.Name + " connection2=" + Connection2.Name;
    }
}
