/*
 * Plugs the conductor office model, board, placeable and item types into the generic bulldozer for
 * removal.
 */
using Game.Building.Placeable;
using Game.Context;
using JetBrains.Annotations;

namespace Game.Building.ConductorOffice
{
    [UsedImplicitly]
    public class ConductorOfficeBulldozer : PlaceableBulldozer<ConductorOffice, BoardConductorOffice, ConductorOfficePlaceable, ConductorOfficeItem>
    {
        
    }
}
