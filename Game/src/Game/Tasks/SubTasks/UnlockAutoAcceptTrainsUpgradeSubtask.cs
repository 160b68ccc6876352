using Game.Board;
using Game.Context;
using Game.Hud.SystemUpgrades;
using Game.Narrations;
using MessagePack;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
	public class UnlockAutoAcceptTrainsUpgradeSubtask : SubTask
	{
		public override bool HasNarrationRepeat { get { return true; } }
		public override bool HasNarrationEnd { get { return true; } }
		public override string NarrationKey { get { return "unlock_auto_accept_trains_upgrade"; } }
		protected override string LsKey { get { return "subtask_unlock_auto_accept_trains_upgrade"; } }

		protected override bool DoneWhenPrincipalGoalFulfilled
		{
			get { return true; }
		}

		public override bool SuspendedByPreceding
		{
			get { return true; }
		}

		public override InputAction FirstInputAction
		{
			get
			{
				// The Keyboard scheme prompts with the primary action; every other scheme prompts
				// with UI navigation.
				if (Ctx.Deps.InputController.PlayerInput.currentControlScheme == "Keyboard")
				{
					return Ctx.Deps.InputActions.GameControls.PrimaryAction;
				}
				else
				{
					return Ctx.Deps.InputActions.UIEvents.Navigate;
				}
			}
		}

		private Hud.SystemUpgrades.SystemUpgradeItem systemUpgradeItem;
		/// <summary>
		/// Fetched once in the constructor. A null item is treated by EvaluateState as not
		/// finished.
		/// </summary>
		private readonly ResearchController.ResearchItem researchItem;

		public override bool DisplayTagWhenDone
		{
			get { return false; }
		}

		public UnlockAutoAcceptTrainsUpgradeSubtask()
		{
			researchItem = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.AutomationAutoAccept);
			SetDescription();
		}

		public override IFocusable GameBoardAreaToTag
		{
			get { return null; }
		}

		public override GameObject UiElementToTag
		{
			get { return GetResearchPanelItem()?.gameObject; }
		}

		private Hud.SystemUpgrades.SystemUpgradeItem GetResearchPanelItem()
		{
			// A cached Unity object compares equal to null once destroyed, so a destroyed item
			// leads to a new search.
			if (systemUpgradeItem != null)
				return systemUpgradeItem;
			// Searches only while the menu shows this upgrade, which avoids a scene-wide
			// FindObjectsOfType scan that could not find the item anyway. Items are matched by
			// research Id.
			if (!(Ctx.Deps.MenuController.SystemUpgradesMenu.IsShown()
				  && Ctx.Deps.MenuController.SystemUpgradesMenu.IsUpgradeShown(researchItem)))
				return null;
			systemUpgradeItem =
				Object.FindObjectsOfType<SystemUpgradeItem>().FirstOrDefault(
					researchPanel => researchPanel.ShownUpgrade.Id == researchItem.Id);
			return systemUpgradeItem;
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (researchItem?.IsFinished() ?? false)
				return SubTaskStatus.Done;
			if (!Equals(Ctx.Deps.MenuController.SystemUpgradesMenu.SystemUpgradeContextPanelView
					.SystemUpgradeContextPanelModel
					?.ResearchItem, GetResearchPanelItem()?.ShownUpgrade))
				return SubTaskStatus.ToDo;

			if (!Ctx.Deps.MenuController.SystemUpgradesMenu.SystemUpgradeContextPanelView.gameObject.activeInHierarchy)
				return SubTaskStatus.ToDo;

			return SubTaskStatus.Fulfilled;
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new UnlockAutoAcceptTrainsUpgradeSubtaskState(this);
		}

		[System.Serializable]
		public class UnlockAutoAcceptTrainsUpgradeSubtaskState : SavedSubTaskState
		{
			UnlockAutoAcceptTrainsUpgradeSubtaskState()
			{
			}

			public UnlockAutoAcceptTrainsUpgradeSubtaskState(UnlockAutoAcceptTrainsUpgradeSubtask item) : base(item)
			{
			}

			public override SubTask Load()
			{
				var subTask = new UnlockAutoAcceptTrainsUpgradeSubtask();
				LoadBase(subTask);
				return subTask;
			}
		}
	}
}
