/*
 * Saves a station as its name and, on load, looks the station up by that name in the station
 * repository, then applies any auto-accept or auto-reverse flag that has a value.
 */
using System;

namespace Game.Railroad
{
    [Serializable]
    public class SavedStationReference
    {
        private readonly string name;
        private readonly bool? autoAccept;
        private readonly bool? autoReverse;

        private SavedStationReference()
        {
        }

        public SavedStationReference(Station station)
        {
            // A null station leaves name null, so Load returns null.
            if (station == null) return;

            name = station.Name;
        }

        public Station Load()
        {
            if (name == null) return null;

            Station station = Context.Ctx.Deps.StationRepository.GetStationByName(name);
            if (autoAccept.HasValue) station.AutoAccept = autoAccept.Value;
            if (autoReverse.HasValue) station.AutoReverse = autoReverse.Value;

            return station;
        }
    }
}
