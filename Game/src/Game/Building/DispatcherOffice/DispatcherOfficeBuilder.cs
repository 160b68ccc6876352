/*
 * Builds dispatcher offices through the generic office builder, supplying the model object and its
 * placeable.
 */
using Game.Board;
using Game.Building.Office;
using Game.Placeables.Items;

namespace Game.Building.DispatcherOffice
{
    public class DispatcherOfficeBuilder: OfficeBuilder<DispatcherOffice, BoardDispatcherOffice, DispatcherOfficeItem>
    {
        /// <summary>
        /// The model starts with no station, because the station comes from placement and is
        /// assigned in CreatePlaceable.
        /// </summary>
        protected override DispatcherOffice CreateModelObject() =>
            new(GridPoint);

        protected override BuildablePlaceable<DispatcherOffice> CreatePlaceable(DispatcherOffice dispatcherOffice)
        {
            // nearestStation was found by the base builder's topology check, so the new office
            // links to the closest active station.
            dispatcherOffice.SetAssignedStation(nearestStation);
            return new DispatcherOfficePlaceable(null, dispatcherOffice);
        }
    }
}
