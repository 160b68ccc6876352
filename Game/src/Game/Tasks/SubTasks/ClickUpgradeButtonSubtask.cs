/*
 * Tutorial step asking the player to install a given system upgrade; it is done as soon as that
 * research item is researched. UiElementToTag highlights the matching upgrade entry, which
 * GetResearchPanelItem finds only while the upgrades menu is open and showing that upgrade. The
 * nested saved state keeps the research kind, an optional value and the app version. On load it
 * resolves the research item through ResearchController and rebuilds the subtask, adjusting saves
 * that have no version.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Hud.SystemUpgrades;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
    public class ClickUpgradeButtonSubtask : AbstractNarrationSubTask
    {
        private readonly ResearchController.ResearchItem researchItem;

        /// <summary>
        /// Panel entry found by GetResearchPanelItem and reused on later reads.
        /// </summary>
        private SystemUpgradeItem systemUpgradeItem;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool SuspendedByPreceding => true;
        
        protected override string LsKey => "subtask_click_upgrade_button";
        
        public override Board.IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag => this.GetResearchPanelItem()?.gameObject;

        public override bool DisplayTagWhenSuspended => false;

        public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.InstallSystemUpgrade;

        public ClickUpgradeButtonSubtask(
            ResearchController.ResearchItem researchItem,
            string narrationKey = null,
            bool hasNarrationStart = true,
            bool hasNarrationRepeat = true,
            bool hasNarrationEnd = true,
            bool playRepeatNarrationDirectly = true
            )
            : base(narrationKey, hasNarrationStart, hasNarrationRepeat, hasNarrationEnd, playRepeatNarrationDirectly: playRepeatNarrationDirectly)
        {
            this.researchItem = researchItem;
            this.SetDescription();
            this.SetActionToDo();
        }

        private SystemUpgradeItem GetResearchPanelItem()
        {
            // SystemUpgradeItem is a Unity object, so the overloaded != treats a destroyed entry
            // as null and a new lookup runs.
            if (this.systemUpgradeItem != null)
            {
                return this.systemUpgradeItem;
            }

            var systemUpgradesMenu = Ctx.Deps.MenuController.SystemUpgradesMenu;
            if (!systemUpgradesMenu.IsShown() || !systemUpgradesMenu.IsUpgradeShown(this.researchItem))
            {
                return null;
            }

            // Matches by research Id across all loaded SystemUpgradeItem objects; if none matches,
            // the field stays null and the next call searches again.
            this.systemUpgradeItem = UnityEngine.Object.FindObjectsOfType<SystemUpgradeItem>()
                .FirstOrDefault((researchPanel) => researchPanel.ShownUpgrade.Id == this.researchItem.Id);
            return this.systemUpgradeItem;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!this.researchItem.Researched)
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return new ClickUpgradeButtonSubtaskState(this);
        }
        
        [Serializable]
        public class ClickUpgradeButtonSubtaskState : SavedAbstractNarrationSubTaskState
        {
            [JetBrains.Annotations.CanBeNull]
            private string gameVersion;
            
            private ResearchController.Research research;
            /// <summary>
            /// When null, Load looks the item up by research kind alone.
            /// </summary>
            private int? researchValue;

            private ClickUpgradeButtonSubtaskState()
            {
                
            }
            
            public ClickUpgradeButtonSubtaskState(ClickUpgradeButtonSubtask item)
                : base(item)
            {
                this.research = item.researchItem.Research;
                this.gameVersion = Application.version;
                this.researchValue = item.researchItem.Value;
            }

            /// <summary>
            /// Saves without a version get a fixed research kind, AutomationAutoAccept, and fixed
            /// narration settings.
            /// </summary>
            private void HandleOldSubtaskCompatibility()
            {
                if (this.gameVersion != null)
                {
                    return;
                }

                this.research = ResearchController.Research.AutomationAutoAccept;
                this.narrationKey = "click_upgrade_button";
                this.hasNarrationStart = false;
                this.hasNarrationRepeat = true;
                this.hasNarrationEnd = true;
            }

            public override SubTask Load()
            {
                // Must run before the research lookup below, since it can replace this.research.
                this.HandleOldSubtaskCompatibility();
                
                ClickUpgradeButtonSubtask item;
                if (this.researchValue != null)
                {
                    item = new ClickUpgradeButtonSubtask(Ctx.Deps.ResearchController.GetResearchItem(this.research, this.researchValue.Value));
                }
                else
                {
                    item = new ClickUpgradeButtonSubtask(Ctx.Deps.ResearchController.GetResearchItem(this.research));
                }
                this.LoadBase(item);
                // After LoadBase, a save that stored no playRepeatNarrationDirectly value and uses
                // this one narration key gets false instead of the constructor's default of true.
                if (this.playRepeatNarrationDirectly == null && this.narrationKey == "click_upgrade_button_automatic_routing")
                {
                    item.playRepeatNarrationDirectly = false;
                }
                return item;
            }
        }
        
    }
}
