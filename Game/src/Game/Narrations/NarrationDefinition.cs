/*
 * Describes a narration request: a voiceover id plus an optional play-immediately flag, a delay in
 * seconds and a time speed constraint. Immediately and the With methods change this instance and
 * return it for chaining.
 */
namespace Game.Narrations {
    public class NarrationDefinition {

        public string VoiceoverId { get; }
        public bool PlayImmediately { get; private set; }

        public float Delay { get; private set; }

        /// <summary>
        /// Null leaves the game's time speed untouched.
        /// </summary>
        public int? TimeSpeedConstraint { get; private set; }
        
        public NarrationDefinition(string voiceoverId, bool playImmediately = false) {
            this.VoiceoverId = voiceoverId;
            this.PlayImmediately = playImmediately;
        }

        public NarrationDefinition Immediately() {
            this.PlayImmediately = true;
            return this;
        }

        public NarrationDefinition WithDelay(float delay) {
            this.Delay = delay;
            return this;
        }

        public NarrationDefinition WithTimeSpeedConstraint(int timeSpeedConstraint) {
            this.TimeSpeedConstraint = timeSpeedConstraint;
            return this;
        }
    }
}
