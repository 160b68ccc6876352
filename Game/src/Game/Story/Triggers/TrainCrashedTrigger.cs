/*
 * On the first train crash after construction, skips any active story chapter and clears the task
 * list, then fires with no payload. The names of the two trains are not used.
 */
using Game.Context;

namespace Game.Story.Triggers
{
	public class TrainCrashedTrigger : AbstractChapterTrigger<object>
	{
		public TrainCrashedTrigger() : base(null)
		{
			Ctx.Deps.EventManager.TrainCrashed += OnTrainCrashed;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.TrainCrashed -= OnTrainCrashed;
		}

		void OnTrainCrashed(string firstTrainName, string secondTrainName)
		{
			if (HasBeenTriggered())
				return;
			
			if (Ctx.Deps.StoryController.ActiveChapter != null) {
				Ctx.Deps.StoryController.SkipActiveChapter();
				Ctx.Deps.GameControllers.TasksController.Clear();
			}
			
			OnEventTriggered(null);
		}
	}
}
