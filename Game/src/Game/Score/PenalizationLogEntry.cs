/*
 * Holds one penalty record: its kind, when it happened, which train, how many points and optional
 * extra text. Every field is readonly and is set only by the public constructor.
 */
using System;

namespace Game.Score {
    [Serializable]
    public class PenalizationLogEntry {
        public readonly TimeSpan Time;
        public readonly string Type;
        public readonly string Train;
        public readonly int Points;
        public readonly string AdditionalInfo;

        /// <summary>
        /// This parameterless private constructor leaves every field at its default.
        /// </summary>
        private PenalizationLogEntry() { }
        public PenalizationLogEntry(string type, TimeSpan time, string train, int points, string additionalInfo = null) {
            Type = type;
            Time = time;
            Train = train;
            Points = points;
            AdditionalInfo = additionalInfo;
        }
    }
}
