/*
 * A set of stop reasons that keeps a 64-bit mask for membership and equality checks. Alongside it
 * is a list that keeps insertion order for enumeration and First. Add, Remove and Clear update
 * both together, so the list never holds duplicates.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Train
{
    public class StopReasonsSet: IEnumerable<StopReason>
    {
        private ulong bits = 0;
        /// <summary>
        /// Each reason maps to one bit by its numeric value; for example, value 3 gives 8. C# takes
        /// a ulong shift count modulo 64, so values must stay within 0..63 to keep their bits
        /// distinct.
        /// </summary>
        private static ulong Bit(StopReason stopReason)=> 1UL << (int)stopReason;
        
        private readonly List<StopReason> stopReasons = new(5);
        public StopReasonsSet() { }

        public StopReasonsSet(IEnumerable<StopReason> where)
        {
            foreach (var b in where)
                Add(b);
        }

        public int Count => stopReasons.Count;

        public bool Remove(StopReason station)
        {
            if ((bits & Bit(station)) == 0)
                return false;

            bits &= ~Bit(station);
            stopReasons.Remove(station);
            return true;
        }

        public IEnumerator<StopReason> GetEnumerator() => stopReasons.GetEnumerator();

        public bool Add(StopReason temporalStopReason)
        {
            if ((bits & Bit(temporalStopReason)) != 0)
                return false;

            bits |= Bit(temporalStopReason);
            stopReasons.Add(temporalStopReason);
            return true;
        }

        public void Clear()
        {
            bits = 0;
            stopReasons.Clear();
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Contains(StopReason station) => (bits & Bit(station)) != 0;

        /// <summary>
        /// Adds the other set's reasons in its order. Reasons already present are skipped and keep
        /// their position.
        /// </summary>
        public void FillFrom(StopReasonsSet otherSet)
        {
            for (var i = 0; i < otherSet.Count; i++)
            {
                Add(otherSet.stopReasons[i]);
            }
        }
        /// <summary>
        /// Throws on an empty set, as Enumerable.First does.
        /// </summary>
        public StopReason First() => stopReasons.First();
        public ISet<StopReason> ToHashSet()=> new HashSet<StopReason>(stopReasons);

        /// <summary>
        /// Compares masks only, so two sets holding the same reasons in different orders count as
        /// the same.
        /// </summary>
        public bool IsSame(StopReasonsSet otherSet) => bits == otherSet.bits;
    }
}
