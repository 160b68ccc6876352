/*
 * Perpetual circuit tutorial level. The constructor assigns a private mini-tutorial script; when
 * Run calls Start, the base turns off save/load, then the script logs and registers
 * PerpetualCircuitTutorialChapter.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class PerpetualCircuitTutorial : Level {
        public PerpetualCircuitTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the perpetual circuit tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new PerpetualCircuitTutorialChapter());
            }
        }
    }
}
