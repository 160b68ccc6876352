/*
 * Counts consecutive clicks on one switch and fires once when that count reaches the configured
 * number. Clicks on non-switch nodes and on switches in the Free state are ignored and leave the
 * streak untouched. The saved state keeps the last switch as a name reference along with both
 * counters, so a reload continues the same streak.
 */
using Game.Context;
using Game.Railroad;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
	public class SwitchBreakNoteTrigger : AbstractChapterTrigger<object>
	{
		private Switch lastSwitchClicked = null;
		private readonly int numOfClicksToTrigger; 
		private int numOfClicks = 0;

		public SwitchBreakNoteTrigger(int numOfClicksToTrigger) : base(null)
		{
			this.numOfClicksToTrigger = numOfClicksToTrigger;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		public override void Destroy()
		{
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, OnNodeClicked);
		}

		private void OnNodeClicked(object[] args)
		{
			if (HasBeenTriggered())
				return;
			
			if (!(args[0] is Switch))
				return;
			
			Switch clickedSwitch = (Switch) args[0];

			if (clickedSwitch.AllocationState == Switch.State.Free) 
				return;

			// Clicking a different switch starts a new streak on it. With a target of 3, clicks A,
			// A, B, B, B fire on the last one.
			if (clickedSwitch != lastSwitchClicked)
			{
				lastSwitchClicked = clickedSwitch;
				numOfClicks = 0;
			}

			numOfClicks++;

			// This is an equality test, so a target of zero or less is never met; the count here
			// is always at least 1.
			if (numOfClicks == numOfClicksToTrigger)
			{
				OnEventTriggered(null);
			}
		}

		[System.Serializable]
		public class SwitchBreakNoteTriggerState : SavedTriggerState
		{
			private SavedNodeReference lastSwitchClicked;
			private int numOfClicksToTrigger;
			private int numOfClicks = 0;

			private SwitchBreakNoteTriggerState()
			{ }

			public SwitchBreakNoteTriggerState(SwitchBreakNoteTrigger item) : base(item)
			{
				if (item.lastSwitchClicked != null)
					lastSwitchClicked = new SavedNodeNameReference(item.lastSwitchClicked);
				
				numOfClicksToTrigger = item.numOfClicksToTrigger;
				numOfClicks = item.numOfClicks;
			}

			public override AbstractChapterTrigger<object> Load()
			{
				// The switch is looked up again from its saved reference, or left null if none was
				// saved.
				var breakNoteTrigger = new SwitchBreakNoteTrigger(numOfClicksToTrigger) 
				{ 
					lastSwitchClicked = (Switch)lastSwitchClicked?.GetNode(), 
					numOfClicks = numOfClicks 
				};

				LoadBase(breakNoteTrigger);

				return breakNoteTrigger;
			}
		}
	}
}
