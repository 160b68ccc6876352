/*
 * A level whose script first runs the shared mini-tutorial start logic. It then logs a message and
 * registers the automatic routing tutorial chapter with the story controller.
 */
using UnityEngine;

namespace Game.Level
{
	public class AutomaticRoutingTutorial : Level
	{
		public AutomaticRoutingTutorial()
        {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript
        {
            protected override void Start()
            {
                base.Start();
                Debug.Log("Starting the automatic routing tutorial");

                Context.Ctx.Deps.StoryController.RegisterChapter(new Story.Tutorial.MiniTutorialChapters.AutomaticRoutingTutorialChapter());
            }
        }
	}
}
