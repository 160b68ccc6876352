/*
 * Shunting sensor tutorial level. When its mini-tutorial script starts, save/load is disabled by
 * the base, a log line is written and ShuntingSensorTutorialChapter is registered with the story
 * controller.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class ShuntingSensorTutorial : Level {
        public ShuntingSensorTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the shunting sensor tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new ShuntingSensorTutorialChapter());
            }
        }
    }
}
