using System;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// Shared input for every incident module's Fire(). Random triggers and debug launches both
    /// pass one, so they go through identical gameplay code; only the seed source and the debug
    /// flag differ. Pure value type, no side effects on construction.
    /// </summary>
    public class IncidentFireContext
    {
        /// <summary>Target/area-selection seed.</summary>
        public int Seed { get; }

        /// <summary>True when fired from the debug menu rather than a random trigger (telemetry/logging only).</summary>
        public bool IsDebug { get; }

        public IncidentFireContext(int seed, bool isDebug = false)
        {
            this.Seed = seed;
            this.IsDebug = isDebug;
        }

        /// <summary>
        /// Per-event RNG for incidental rolls inside a module's Fire().
        /// Built from the same <see cref="Seed"/> the target selection consumes: same seed ⇒
        /// same outcome.
        /// </summary>
        public Random NewRandom()
        {
            // A fresh Random per call, so each caller gets the same sequence from the start. Two
            // NewRandom calls on one context repeat each other's values.
            return new Random(Seed);
        }
    }
}
