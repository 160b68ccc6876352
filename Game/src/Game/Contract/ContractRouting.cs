/*
 * Holds a train type and an ordered station list that are compared by value, with a hash built
 * from the same parts. The nested saved form swaps each station for a saved reference and rebuilds
 * the routing through Load.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game.Contract
{
    public class ContractRouting
    {
        private readonly TrainType trainType;
        private readonly List<Station> stations;

        /// <summary>
        /// Returns a fresh copy, so callers cannot alter the routing's own list.
        /// </summary>
        public List<Station> Stations => stations.ToList();

        public ContractRouting(TrainType trainType, IEnumerable<Station> stations)
        {
            this.trainType = trainType;
            this.stations = stations.ToList();
        }

        private bool Equals(ContractRouting other)
        {
            // Station order counts: routes A,B and B,A are not equal.
            return trainType == other.trainType && stations.SequenceEqual(other.stations);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ContractRouting)obj);
        }

        public override int GetHashCode()
        {
            int result = 19 * trainType.GetHashCode();
            foreach (Station station in stations)
            {
                // Folds in order, so two stations s1,s2 give (19*t*31 + s1)*31 + s2.
                result = result * 31 + station.GetHashCode();
            }

            return result;
        }

        public class SavedContractRouting
        {
            private readonly TrainType trainType;
            private readonly List<SavedStationReference> stations;

            private SavedContractRouting()
            {
            }

            public SavedContractRouting(ContractRouting contractRouting)
            {
                this.trainType = contractRouting.trainType;
                this.stations = contractRouting.stations.Select(s => new SavedStationReference(s)).ToList();
            }

            public ContractRouting Load()
            {
                ContractRouting loaded = new ContractRouting(this.trainType, this.stations.Select(s => s.Load()));
                // If any station reference fails to resolve to a station, the whole routing is
                // dropped and null is returned.
                if (loaded.Stations.Contains(null)) return null;
                return loaded;
            }

        }
    }
}
