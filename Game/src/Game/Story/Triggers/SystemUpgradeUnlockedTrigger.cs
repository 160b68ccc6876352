/*
 * Fires once, with no payload, when a research completes. The two conversion researches never
 * trigger it. RegionalContracts and OneTimeContractsFr do not trigger it while the story
 * controller holds a BuildDispatcherOfficeHintChapter. It listens to ResearchCompleted from
 * construction until Destroy.
 */
using Game.Context;
using Game.Story.Tutorial.EventBasedChapters;

namespace Game.Story.Triggers
{
	public class SystemUpgradeUnlockedTrigger : AbstractChapterTrigger<object>
	{
		public SystemUpgradeUnlockedTrigger(Timer timer) : base(timer)
		{
			Ctx.Deps.EventManager.ResearchCompleted += OnResearchCompleted;
		}

		public override void Destroy()
		{
			base.Destroy();
			Ctx.Deps.EventManager.ResearchCompleted -= OnResearchCompleted;
		}

		private void OnResearchCompleted(ResearchController.ResearchItem researchItem)
		{
			if (HasBeenTriggered())
				return;

			var researchType = researchItem.Research;
			// When no such hint chapter is found, these two contract researches fall through to
			// the checks below and trigger normally.
			if (researchType == ResearchController.Research.RegionalContracts ||
			    researchType == ResearchController.Research.OneTimeContractsFr)
			{
				var storyController = Ctx.Deps.StoryController;
				if (storyController.GetChapter<BuildDispatcherOfficeHintChapter>() != null)
					return;
			}
	
			if (researchItem.Research.Equals(ResearchController.Research.PrimaryToSecondaryConvert) ||
			    researchItem.Research.Equals(ResearchController.Research.SecondaryToPrimaryConvert))
				return;

			OnEventTriggered(null);
		}

		[System.Serializable]
		public class SystemUpgradeUnlockedTriggerState : SavedTriggerState
		{
			private SystemUpgradeUnlockedTriggerState()
			{ }

			public SystemUpgradeUnlockedTriggerState(SystemUpgradeUnlockedTrigger item) : base(item)
			{
			}

			public override AbstractChapterTrigger<object> Load()
			{
				// Loaded without a timer; LoadBase applies the saved base state.
				var buildTrigger = new SystemUpgradeUnlockedTrigger(null);

				LoadBase(buildTrigger);

				return buildTrigger;
			}
		}
	}
}
