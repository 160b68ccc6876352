/*
 * Fires once, with no payload, on the first NewUpgradeTierReached event of any research type and
 * tier; neither the tier type nor the tier number is inspected. The subscription runs from
 * construction until Destroy. The saved form rebuilds the trigger without a timer before calling
 * LoadBase.
 */
using Game.Context;

namespace Game.Story.Triggers
{
	public class TierReachedHintTrigger : AbstractChapterTrigger<object>
	{
		public TierReachedHintTrigger(Timer timer = null) : base(timer)
		{
			Ctx.Deps.EventManager.NewUpgradeTierReached += OnNewUpgradeTierReached;
		}

		private void OnNewUpgradeTierReached(ResearchController.ResearchType tierType, int newTier)
		{
			if (HasBeenTriggered())
				return;
			
			OnEventTriggered(null);
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Ctx.Deps.EventManager.NewUpgradeTierReached -= OnNewUpgradeTierReached;
		}

		[System.Serializable]
		public class TierReachedHintTriggerState : SavedTriggerState
		{
			private TierReachedHintTriggerState()
			{ }

			public TierReachedHintTriggerState(TierReachedHintTrigger item) : base(item)
			{
			}

			public override AbstractChapterTrigger<object> Load()
			{
				var newTrigger = new TierReachedHintTrigger(null);

				LoadBase(newTrigger);

				return newTrigger;
			}
		}
	}
}
