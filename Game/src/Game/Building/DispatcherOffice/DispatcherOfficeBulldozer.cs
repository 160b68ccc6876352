/*
 * Removes dispatcher offices through the generic placeable bulldozer, with no extra behaviour.
 */
using Game.Building.Office;
using Game.Building.Placeable;
using Game.Placeables.Items;

namespace Game.Building.DispatcherOffice
{
    public class DispatcherOfficeBulldozer: PlaceableBulldozer<DispatcherOffice, BoardDispatcherOffice, DispatcherOfficePlaceable, DispatcherOfficeItem> { }
}
