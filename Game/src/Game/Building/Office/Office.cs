/*
 * The model of an office on the board: its grid position, its assigned station and a link to its
 * board object. Saving picks the subclass's saved record by pattern match and wraps it. The
 * MessagePack union tags let the abstract SavedOffice type deserialize into the right subclass.
 */
using Game.Board;
using MessagePack;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Office
{
    public abstract class Office : IGrabbableModelObject, IFocusViewModel
    {
        public bool BuiltFromInventory { get; set; }
        public Vector2 GridPoint { get; private set; }
        /// <summary>
        /// An office is always grabbed from where it stands, so this is never null.
        /// </summary>
        public Vector2? GrabbedFrom => GridPoint;
        public IBoardObject BoardObject { get; set; }
        public Station Station { get; private set; }
        /// <summary>
        /// Like a node's name, it is made of the type and the grid point, so it changes when the
        /// office moves.
        /// </summary>
        public string Name => $"{GetType().Name}:{GridPoint.x}:{GridPoint.y}";
        public string FriendlyName => Name;

        /// <summary>
        /// An office type not listed here gives a wrapper around null.
        /// </summary>
        public ISavedModelObjectData GetSavedModelObjectData() => new OfficeNetworkDataWrapper(this switch
        {
            DispatcherOffice.DispatcherOffice office => new DispatcherOffice.DispatcherOffice.SavedDispatcherOffice(office),
            ConductorOffice.ConductorOffice office => new ConductorOffice.ConductorOffice.SavedConductorOffice(office),
            SurveyOffice.SurveyOffice office => new SurveyOffice.SurveyOffice.SavedSurveyOffice(office),
            SchedulerOffice.SchedulerOffice office => new SchedulerOffice.SchedulerOffice.SavedSchedulerOffice(office),
            _ => null
        });

        // The name follows from the grid point, which the saved data already restores.
        public void SetNameAfterLoad(string name) { }

        /// <summary>
        /// The station is optional, so an office can exist unassigned until a builder or the
        /// configuration panel sets it.
        /// </summary>
        protected Office(Vector2 gridPoint, Station station = null)
        {
            GridPoint = gridPoint;
            Station = station;
        }

        /// <summary>
        /// Only the position changes here, so Name and GrabbedFrom follow the new grid point while
        /// the station stays assigned.
        /// </summary>
        public void MoveTo(Vector2 gridPoint)
        {
            GridPoint = gridPoint;
        }

        public void SetAssignedStation(Station station)
        {
            // Setting the same station again returns early and skips the board refresh.
            if (Station == station) return;

            Station = station;
            ((Highlightable) BoardObject)?.Refresh();
        }

        public virtual void OnBulldozedIrreversibly() { }

        /// <summary>
        /// Union keys are written into saved data, so changing an existing number or type pairing
        /// breaks loading of older saves.
        /// </summary>
        [MessagePack.Union(0, typeof(global::Game.Building.DispatcherOffice.DispatcherOffice.SavedDispatcherOffice))]
        [MessagePack.Union(1, typeof(global::Game.Building.ConductorOffice.ConductorOffice.SavedConductorOffice))]
        [MessagePack.Union(2, typeof(global::Game.Building.SurveyOffice.SurveyOffice.SavedSurveyOffice))]
        [MessagePack.Union(3, typeof(global::Game.Building.SchedulerOffice.SchedulerOffice.SavedSchedulerOffice))]
        [System.Serializable]
        public abstract class SavedOffice
        {
            protected Vector2 gridPoint;
            protected SavedStationReference stationReference;

            // Needed for deserialization
            protected SavedOffice() { }

            protected SavedOffice(Office office)
            {
                gridPoint = office.GridPoint;
                // A reference object is created even when the station is null, and loading then
                // returns null for it.
                stationReference = new SavedStationReference(office.Station);
            }
        }
    }
}
