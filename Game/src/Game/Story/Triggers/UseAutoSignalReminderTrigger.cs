/*
 * Once AutomaticRouting has been researched, counts clicks on manual semaphores that are not in
 * the Allocated state. It fires once, with no payload, when the count reaches the configured
 * number. The count and the target are saved and restored; loading passes no timer.
 */
using Game.Context;
using Game.Railroad;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
	public class UseAutoSignalReminderTrigger : AbstractChapterTrigger<object>
	{
		private int numOfSignalsClicks;
		private readonly int numOfClicksToTrigger;

		public UseAutoSignalReminderTrigger(int numOfClicksToTrigger, Timer timer) : base(timer)
		{
			this.numOfClicksToTrigger = numOfClicksToTrigger;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		private void OnNodeClicked(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			// Clicks made before the research is done are not counted at all, so the count starts
			// with the first qualifying click after it.
			if (!Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AutomaticRouting))
				return;
			
			if (!(args[0] is Semaphore))
				return;
			
			Semaphore semaphore = (Semaphore) args[0];
			Node.State state = (Node.State) args[1];
			if (semaphore != null && semaphore.Type == Semaphore.SemaphoreType.Manual &&
			    state != Node.State.Allocated)
			{
				numOfSignalsClicks++;

				// This is an at-least test, so a target of zero or less fires on the first
				// qualifying click.
				if (numOfSignalsClicks >= numOfClicksToTrigger)
				{
					OnEventTriggered(null);
				}
			}
		}

		[System.Serializable]
		public class UseAutoSignalReminderTriggerState : SavedTriggerState
		{
			private int numOfClicksToTrigger;
			private int numOfSignalsClicks;

			private UseAutoSignalReminderTriggerState()
			{ }

			public UseAutoSignalReminderTriggerState(UseAutoSignalReminderTrigger item) : base(item)
			{
				numOfClicksToTrigger = item.numOfClicksToTrigger;
				numOfSignalsClicks = item.numOfSignalsClicks;
			}

			public override AbstractChapterTrigger<object> Load()
			{
				var useNoteTrigger = new UseAutoSignalReminderTrigger(numOfClicksToTrigger, null)
												{ numOfSignalsClicks = numOfSignalsClicks };

				LoadBase(useNoteTrigger);

				return useNoteTrigger;
			}
		}
	}
}
