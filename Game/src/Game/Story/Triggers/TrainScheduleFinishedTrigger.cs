/*
 * Fires once when a train finishes its schedule. The payload is true only if the train missed the
 * time on at least one visit. It listens from construction until Destroy; loading rebuilds it
 * without a timer before calling LoadBase.
 */
using Game.Context;
using Game.Train;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
	
	/// <summary>
	/// Triggers story chapter after player finishes a train schedule
	/// </summary>
	public class TrainScheduleFinishedTrigger : AbstractChapterTrigger<bool>
	{
		public TrainScheduleFinishedTrigger(Timer timer = null) : base(timer)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
		}

		public override void Destroy()
		{
			base.Destroy();

			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
		}

		private void OnTrainScheduleFinished(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			var train = args[0] as Train.Train;
			// The as cast gives null for a non-train argument, so that case yields false, the same
			// as a train with every visit on time.
			OnEventTriggered(train != null && !train.AllVisitsOnTime);
		}

		
		[System.Serializable]
		public class TrainScheduleFinishedTriggerState : SavedTriggerState
		{
			private TrainScheduleFinishedTriggerState()
			{ }

			public TrainScheduleFinishedTriggerState(TrainScheduleFinishedTrigger item) : base(item)
			{ }

			public override AbstractChapterTrigger<bool> Load()
			{
				var cameraTrigger = new TrainScheduleFinishedTrigger(null);

				LoadBase(cameraTrigger);

				return cameraTrigger;
			}
		}
	}
}
