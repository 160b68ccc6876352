/*
 * Relay sensor tutorial level. The constructor sets a mini-tutorial script whose Start turns off
 * save/load through the base, logs, then registers RelaySensorTutorialChapter with the story
 * controller.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class RelaySensorTutorial : Level {
        public RelaySensorTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the relay sensor tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new RelaySensorTutorialChapter());
            }
        }
    }
}
