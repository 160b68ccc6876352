/*
 * Asks the player to open a given research item in the system upgrades menu. It is fulfilled while
 * the menu's context panel shows that item and is active in the hierarchy. The item's panel entry
 * is looked up for tagging and cached once found. The saved state keeps the research id and
 * resolves it against the research controller's items on load.
 */
using System.Linq;
using Game.Context;
using Game.Hud.SystemUpgrades;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
	public class SelectUpgradeSubtask : AbstractNarrationSubTask
	{
		private SystemUpgradeItem systemUpgradeItem;
		private readonly ResearchController.ResearchItem researchItem;
		protected override string LsKey => "subtask_select_upgrade";
		protected override bool DoneWhenPrincipalGoalFulfilled => true;
		public override bool SuspendedByPreceding => true;
		public override Board.IFocusable GameBoardAreaToTag => null;

		public override GameObject UiElementToTag => GetResearchPanelItem()?.gameObject;
		/// <summary>
		/// The hinted input is the primary action for the Keyboard control scheme, and UI
		/// navigation for any other scheme.
		/// </summary>
		public override InputAction FirstInputAction => Ctx.Deps.InputController.PlayerInput.currentControlScheme == "Keyboard" ? Ctx.Deps.InputActions.GameControls.PrimaryAction : Ctx.Deps.InputActions.UIEvents.Navigate;
		public override bool DisplayTagWhenDone => false;

		public SelectUpgradeSubtask(ResearchController.ResearchItem researchItem, string narrationKey = null, bool hasNarrationStart = true, bool hasNarrationRepeat = true, bool hasNarrationEnd = true, bool playRepeatNarrationDirectly = true) : base(narrationKey,
				hasNarrationStart,
				hasNarrationRepeat,
				hasNarrationEnd,
				null,
				playRepeatNarrationDirectly)
		{
			this.researchItem = researchItem;
			SetDescription(researchItem.Title);
		}

		private SystemUpgradeItem GetResearchPanelItem()
		{
			// Only a non-null lookup is cached, so the entry is looked up again until the menu
			// shows it.
			if (systemUpgradeItem != null)
			{
				return systemUpgradeItem;
			}

			systemUpgradeItem = Ctx.Deps.MenuController.SystemUpgradesMenu.GetUpgradeIfShown(researchItem);
			return systemUpgradeItem;
		}

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			if (!Equals(Ctx.Deps.MenuController.SystemUpgradesMenu.SystemUpgradeContextPanelView.SystemUpgradeContextPanelModel?.ResearchItem,
					researchItem))
			{
				return SubTaskStatus.ToDo;
			}

			if (!Ctx.Deps.MenuController.SystemUpgradesMenu.SystemUpgradeContextPanelView.gameObject.activeInHierarchy)
			{
				return SubTaskStatus.ToDo;
			}

			return SubTaskStatus.Fulfilled;
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SelectUpgradeSubtaskState(this);
		}

		[System.Serializable]
		public class SelectUpgradeSubtaskState : SavedAbstractNarrationSubTaskState
		{
			string researchId;

			private SelectUpgradeSubtaskState() { }

			public SelectUpgradeSubtaskState(SelectUpgradeSubtask item) : base(item)
			{
				researchId = item.researchItem.Id;
			}

			public override SubTask Load()
			{
				var item = new SelectUpgradeSubtask(Ctx.Deps.ResearchController.ResearchItems.FirstOrDefault(item => item.Id == researchId));
				LoadBase(item);
				// Runs after LoadBase, so this value is the one the subtask keeps. When the state
				// holds no playRepeatNarrationDirectly value and the key is
				// select_automatic_routing_upgrade, repeat narration is not played directly.
				if (playRepeatNarrationDirectly == null && narrationKey == "select_automatic_routing_upgrade")
				{
					item.playRepeatNarrationDirectly = false;
				}
				return item;
			}
		}
	}
}
