/*
 * Mini-tutorial script base. Start turns off save/load for the level, Save returns null and Load
 * ignores its state, so nothing persists.
 */
using Game.Context;
using UnityEngine;

namespace Game.Level {
    public abstract class MiniTutorialLevelScript : LevelScript {
        protected override void Start() {
            base.Start();
            Level.LevelDefinition.SaveLoadPossible = false;
        }

        public override LevelState Save() {
            return null;
        }

        public override void Load(LevelState state) {
        }
    }
}
