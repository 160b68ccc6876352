/*
 * Counts clicks on manual semaphores that are not in the Allocated state. It fires once, with no
 * payload, when enough clicks have built up and a waiting period has passed. Each stopped
 * narration moves the earliest trigger time to five minutes of game time after that moment. The
 * click count and the earliest time are both saved and restored on load.
 */
using Game.Context;
using System;
using Game.Narrations;
using Game.Railroad;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
	public class UnlockAutomaticRoutingTrigger : AbstractChapterTrigger<object>
	{
		private int numOfSignalsClicks;
		private readonly int numOfClicksToTrigger;
		private TimeSpan timeToTrigger;

		public UnlockAutomaticRoutingTrigger(int numOfClicksToTrigger) : base(null)
		{
			this.numOfClicksToTrigger = numOfClicksToTrigger;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
			Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
			Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
		}

		void OnNarrationStopped(Narration narration)
		{
			// Every stopped narration resets this time, so a later narration can push triggering
			// back again.
			timeToTrigger = Ctx.Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(5));
		}

		private void OnNodeClicked(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			if (!(args[0] is Semaphore))
				return;
			
			Semaphore semaphore = (Semaphore) args[0];
			Node.State state = (Node.State) args[1];
			if (semaphore != null && semaphore.Type == Semaphore.SemaphoreType.Manual &&
			    state != Node.State.Allocated)
			{
				numOfSignalsClicks++;
				
				// Both conditions must hold on the same click. With a target of 4 and a narration
				// ending at 10:00, a fourth click at 10:03 is counted but does not fire; the next
				// qualifying click at or after 10:05 fires. Until a narration stops, timeToTrigger
				// keeps its default of zero.
				if (Ctx.Deps.GameControllers.TimeController.CurrentTime >= timeToTrigger &&
				    numOfSignalsClicks >= numOfClicksToTrigger)
				{
					OnEventTriggered(null);
				}
			}
		}

		[System.Serializable]
		public class UnlockAutomaticRoutingTriggerState : SavedTriggerState
		{
			private int numOfClicksToTrigger;
			private int numOfSignalsClicks;

			private TimeSpan timeToTrigger;

			private UnlockAutomaticRoutingTriggerState()
			{ }

			public UnlockAutomaticRoutingTriggerState(UnlockAutomaticRoutingTrigger item) : base(item)
			{
				numOfClicksToTrigger = item.numOfClicksToTrigger;
				numOfSignalsClicks = item.numOfSignalsClicks;
				timeToTrigger = item.timeToTrigger;
			}

			public override AbstractChapterTrigger<object> Load()
			{
				var useNoteTrigger = new UnlockAutomaticRoutingTrigger(numOfClicksToTrigger)
				{ 
					numOfSignalsClicks = numOfSignalsClicks,
					timeToTrigger = timeToTrigger
				};

				LoadBase(useNoteTrigger);

				return useNoteTrigger;
			}
		}
	}
}
