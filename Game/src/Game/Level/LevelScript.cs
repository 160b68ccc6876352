/*
 * Base class for per-level behaviour. Run binds the level, calls the overridable Start hook, then
 * sets Running. RunAfterLoad only sets Running, for scripts restored through Load. Save defaults
 * to an empty state.
 */
namespace Game.Level {
    public abstract class LevelScript {
        protected Level Level;
        public bool Running { get; private set; }

        /// <summary>
        /// Needs Level to have been assigned, which Run does.
        /// </summary>
        protected string uuid => Level.LevelDefinition.Uuid;

        public void Run(Level level) {
            Level = level;

            Start();

            Running = true;
        }

        public void RunAfterLoad() {
            Running = true;
        }

        protected virtual void Start() {
        }

        public virtual void OnFixedUpdate() {
        }

        public void StopLevel() {
            Running = false;
        }

        public virtual LevelState Save() {
            return new EmptyLevelState();
        }

        public virtual void Load(LevelState state) {
        }

        public virtual void OnLevelStart() {
        }

        public virtual void BeforeLevelCleared() {
        }
    }
}
