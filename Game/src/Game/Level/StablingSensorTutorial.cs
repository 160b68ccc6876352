/*
 * Stabling sensor tutorial level. The constructor assigns a mini-tutorial script whose Start
 * disables save/load via the base, logs, and registers StablingSensorTutorialChapter with the
 * story controller.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class StablingSensorTutorial : Level {
        public StablingSensorTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the stabling sensor tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new StablingSensorTutorialChapter());
            }
        }
    }
}
