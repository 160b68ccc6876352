/*
 * Loco coupling tutorial level. Its constructor installs a mini-tutorial script whose Start lets
 * the base turn off save/load, then logs and registers LocoCouplingTutorialChapter with the story
 * controller.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class LocoCouplingTutorial : Level {
        public LocoCouplingTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the loco coupling tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new LocoCouplingTutorialChapter());
            }
        }
    }
}
