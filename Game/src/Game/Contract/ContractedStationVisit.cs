/*
 * Describes one planned stop, or pass-through, of a contracted train at a station, and lets it be
 * saved and restored. A visit holds the station, a dwell time and a terminus flag, and a zero
 * dwell time means the train passes without stopping. The nested saved form copies these values
 * into its own fields, with the station kept as a SavedStationReference. Load rebuilds the visit
 * through the private constructor. Equality and hashing use all three values, so two separately
 * built visits with the same values compare equal.
 */
using System;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Contract
{
    public class ContractedStationVisit
    {
        [NotNull]
        public readonly Station             Station;
        public TimeSpan                     Duration;
        public readonly bool                IsTerminus;

        /// <summary>
        /// NonStop is computed from Duration, so writing Duration later also changes NonStop,
        /// Equals and GetHashCode.
        /// </summary>
        public bool                         NonStop                 => Duration == TimeSpan.Zero;
        
        /// <summary>
        /// A non-stop visit gets a zero duration, and a stopping one gets
        /// TrainController.DefaultStopDuration.
        /// </summary>
        public ContractedStationVisit([NotNull] Station station, bool nonStop, bool isTerminus)
            : this(station, nonStop ? TimeSpan.Zero : TrainController.DefaultStopDuration, isTerminus) {}

        public ContractedStationVisit([NotNull] Station station, TimeSpan duration, bool isTerminus)
            : this(station, null, duration, isTerminus) {}

        private ContractedStationVisit([NotNull] Station station, TimeSpan? offset, TimeSpan duration, bool isTerminus) {
            // A null station is accepted only while the game runs in editor mode; in any other
            // mode it throws.
            if (station == null && Context.Ctx.Deps.CurrentMode != Context.GameMode.Editor) {
                throw new ArgumentNullException("station");
            }
            Station = station;
            Duration = duration;
            IsTerminus = isTerminus;
        }
        
        [Serializable]
        public class SavedContractedStationVisit
        {
            private readonly SavedStationReference      stationReference;
            private readonly TimeSpan?                  offset;
            private readonly TimeSpan                   duration;
            private readonly bool                       isTerminus;
            
            private SavedContractedStationVisit() { }

            public SavedContractedStationVisit(ContractedStationVisit contractedStationVisit)
            {
                // A null visit leaves stationReference null, which Load turns back into a null
                // visit.
                if (contractedStationVisit == null)
                {
                    return;
                }

                stationReference = new SavedStationReference(contractedStationVisit.Station);
                duration = contractedStationVisit.Duration;
                isTerminus = contractedStationVisit.IsTerminus;
            }

            public ContractedStationVisit Load()
            {
                if (stationReference == null)
                {
                    return null;
                }
                return new ContractedStationVisit(stationReference.Load(), offset, duration, isTerminus);
            }
        }
        
        public override string ToString()
        {
            return $"ContractedStationVisit {Station}:{Duration}";
        }
        
        private bool Equals(ContractedStationVisit other)
        {
            return Station.Equals(other.Station) && Duration.Equals(other.Duration) && IsTerminus == other.IsTerminus;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // This requires the exact same runtime type, so a subclass instance never equals a
            // base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ContractedStationVisit)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the three fields by multiplying by 397 and XOR-ing; unchecked lets the
                // products wrap instead of throwing on overflow.
                var hashCode = Station.GetHashCode();
                hashCode = (hashCode * 397) ^ Duration.GetHashCode();
                hashCode = (hashCode * 397) ^ IsTerminus.GetHashCode();
                return hashCode;
            }
        }
    }
}
