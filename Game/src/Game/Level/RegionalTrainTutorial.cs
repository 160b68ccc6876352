/*
 * Regional train tutorial level. Once started, its script disables save/load through
 * MiniTutorialLevelScript, writes a log line and registers RegionalTrainTutorialChapter with the
 * story controller.
 */
using Game.Context;
using UnityEngine;
using Game.Story.Tutorial.MiniTutorialChapters;

namespace Game.Level {
    public class RegionalTrainTutorial : Level {
        public RegionalTrainTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the regional train tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new RegionalTrainTutorialChapter());
            }
        }
    }
}
