/*
 * A level whose script first runs the shared mini-tutorial start logic. It then logs a message and
 * registers the arrival sensor tutorial chapter with the story controller.
 */
using UnityEngine;

namespace Game.Level
{
	public class ArrivalSensorTutorial : Level
	{
		public ArrivalSensorTutorial()
        {
            LevelScript = new Script();
        }

        private class Script : MiniTutorialLevelScript
        {
            protected override void Start()
            {
                base.Start();
                Debug.Log("Starting the arrival sensor tutorial");

                Context.Ctx.Deps.StoryController.RegisterChapter(new Story.Tutorial.MiniTutorialChapters.ArrivalSensorTutorialChapter());
            }
        }
	}
}
