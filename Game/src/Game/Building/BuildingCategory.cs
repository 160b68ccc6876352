/*
 * Enumerates the four categories that building items are sorted into.
 */
namespace Game.Building
{
    public enum BuildingCategory
    {
        Connections,
        Signals,
        Sensors,
        Buildings
    }
}
