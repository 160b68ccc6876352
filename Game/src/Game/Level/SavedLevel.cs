/*
 * Captures a level script's Save result. Load hands that state back to the script's Load, then
 * RunAfterLoad marks the script running without calling Start.
 */
using System;

namespace Game.Level {
    [Serializable]
    public class SavedLevel {
        private readonly LevelState state;

        private SavedLevel() {
        }

        public SavedLevel(Level level) {
            state = level.LevelScript.Save();
        }

        public void Load(Level level) {
            level.LevelScript.Load(state);
            level.LevelScript.RunAfterLoad();
        }
    }

    [Serializable]
    public class EmptyLevelState : LevelState {
    }
}
