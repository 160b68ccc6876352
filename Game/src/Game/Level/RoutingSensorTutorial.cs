/*
 * Routing sensor tutorial level. Its private script's Start first lets MiniTutorialLevelScript
 * disable save/load, then logs and registers RoutingSensorTutorialChapter with the story
 * controller.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class RoutingSensorTutorial : Level {
        public RoutingSensorTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the routing sensor tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new RoutingSensorTutorialChapter());
            }
        }
    }
}
