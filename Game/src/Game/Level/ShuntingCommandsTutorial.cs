/*
 * Shunting commands tutorial level. Its constructor installs a mini-tutorial script; on Start the
 * base turns off save/load, and the script then logs and registers ShuntingCommandsTutorialChapter
 * with the story controller.
 */
using Game.Context;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;

namespace Game.Level {
    public class ShuntingCommandsTutorial : Level {
        public ShuntingCommandsTutorial() {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript {
            protected override void Start() {
                base.Start();
                Debug.Log("Starting the shunting commands tutorial");
                Ctx.Deps.StoryController.RegisterChapter(new ShuntingCommandsTutorialChapter());
            }
        }
    }
}
