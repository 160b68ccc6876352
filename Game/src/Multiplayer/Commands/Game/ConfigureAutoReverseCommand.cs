/*
 * Sets a station's AutoReverse flag on each peer; the station is written with WriteStation and the
 * flag as a bool, and both are read back in the same order.
 */
using Game.Railroad;
using Utils.Extensions;
using Mirror;

namespace Multiplayer.Commands.Game;

[CommandName("configureAutoReverse")]
public class ConfigureAutoReverseCommand : AbstractCommand
{
    public Station Station = null!;
    public bool State;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteStation(Station);
        writer.Write(State);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Station = reader.ReadStation()!;
        State = reader.Read<bool>();
    }

    public override void Run()
    {
        Station.AutoReverse = State;
    }

    public override string ToString()
    {
        return $"{nameof(ConfigureAutoReverseCommand)} station={Station} state={State}";
    }
}
