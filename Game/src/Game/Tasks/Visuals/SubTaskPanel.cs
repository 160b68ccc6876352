/*
 * List panel that shows the subtasks of its assigned Task as rows, using SubTaskPanelItem as the
 * prefab for each.
 */
using Game.Hud;
using System.Collections.Generic;
using System.Threading.Tasks;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Game.Context;
using Game.Hud.LeftPanel;
using Game.Placeables;
using Game.Tasks.SubTasks;
using DG.Tweening;
using TMPro;
using System.Linq;

namespace Game.Tasks.Visuals {
    public class SubTaskPanel : AbstractListPanel<SubTask, SubTaskPanelItem> {

        public SubTaskPanelItem SubTaskPanelItem;
        public global::Game.Tasks.Task Task;

        private List<SubTask> emptyList = new();

        protected override bool ManualLayout => false;

        protected override IList<SubTask> GetItems() {
            // With no task it returns the shared empty list; otherwise it returns a fresh copy of
            // the task's subtasks rather than the task's own collection.
            return Task == null ? emptyList : Task.SubTasks.ToList();
        }

        protected override SubTaskPanelItem GetItemPrefab() {
            return SubTaskPanelItem;
        }
    }
}
