/*
 * A connection tied to a station, with a maximum distance from that station.
 */
namespace Game.Railroad
{
    public interface IConnectionBoundToStation
    {
        Station Station { get; set; }
        int MaxDistanceFromStation { get; }
    }
}
