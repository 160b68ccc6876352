/*
 * Builds conductor offices at the builder's grid point and wraps each one in a placeable after
 * attaching it to the nearest station.
 */
using Game.Contract;
using Game.Building.Office;
using Game.Context;
using Game.Placeables.Items;
using Game.Placeables;
using JetBrains.Annotations;

namespace Game.Building.ConductorOffice
{
    [UsedImplicitly]
    public class ConductorOfficeBuilder : OfficeBuilder<ConductorOffice, BoardConductorOffice, ConductorOfficeItem>
    {
        protected override ConductorOffice CreateModelObject()
        {
            return new ConductorOffice(GridPoint);
        }

        protected override BuildablePlaceable<ConductorOffice> CreatePlaceable(ConductorOffice modelObject)
        {
            // The station is assigned here rather than in CreateModelObject, so the office only
            // gets its station once a placeable is made for it.
            modelObject.SetAssignedStation(nearestStation);
            return new ConductorOfficePlaceable(null, modelObject);
        }
    }
}
