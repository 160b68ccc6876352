/*
 * Fires its chapter trigger with the train when details are shown for a train whose IsKeepType is
 * true. A null train compares as not true and is skipped.
 */
using Game.Context;
using Game.Train;

namespace Game.Story.Triggers.FirstTypeTrainTriggers
{
	public class FirstTrainEndInCyTrigger : AbstractChapterTrigger<Train.Train>
	{
		public FirstTrainEndInCyTrigger() : base(null)
		{
			Ctx.Deps.EventManager.TrainDetailsShown += OnTrainDetailsShown;
		}
		
		public override void Destroy()
		{
			base.Destroy();
			
			Ctx.Deps.EventManager.TrainDetailsShown -= OnTrainDetailsShown;
		}
		
		void OnTrainDetailsShown(Train.Train train)
		{
			if (train?.IsKeepType == true)
			{
				OnEventTriggered(train);
			}
		}
	}
}
