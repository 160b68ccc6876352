/*
 * Asks the player to notice one building item's button in the construction bottom bar. The button
 * is searched for with FindObjectOfType only while the building bottom bar is active, and it is
 * cached once found. Progress depends on narration events: the constructor subscribes to
 * NarrationStopped, and the handler sets a flag when the voiceover named by the narration key plus
 * _start stops. EvaluateState maps that flag to Fulfilled. OnDestroy removes the handler, and the
 * nested state class saves the item id and the flag.
 */
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Narrations;
using UnityEngine;

#nullable enable
namespace Game.Tasks.SubTasks
{
    /// <summary>
    /// Subtask for noticing some of building items in construction menu.
    /// </summary>
    public class NoticeItemInConstructionMenuSubTask : AbstractNarrationSubTask
    {
        #region Private fields

        private readonly IBuildingItem buildingItem;
        /// <summary>
        /// Cached once found. A destroyed Unity object compares equal to null, so a button
        /// destroyed with the bar triggers a new lookup.
        /// </summary>
        private GameObject? buttonToHighlight;

        private bool narrationFinished;

        #endregion

        protected override string? LsKey => "subtask_notice_auto_signal";

        #region Subtask overrides

        public override IFocusable? GameBoardAreaToTag => null;

        public override UnityEngine.GameObject? UiElementToTag
        {
            get
            {
                if (buttonToHighlight != null)
                {
                    return buttonToHighlight;
                }

                if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is not BuildingBottomBarPlaceable)
                {
                    return null;
                }

                // Each null-conditional yields null if there is no bottom bar view or no button
                // for the item, and the search is tried again on the next access.
                buttonToHighlight = Object.FindObjectOfType<BuildingBottomBarView>()?.GetBuildButton(buildingItem)?.gameObject;
                return buttonToHighlight;
            }
        }

        public override bool SuspendedByPreceding => true;

        #endregion

        public NoticeItemInConstructionMenuSubTask(IBuildingItem buildingItem, string? narrationKey = null, bool hasNarrationStart = true,
            bool hasNarrationRepeat = true, bool hasNarrationEnd = true) : base(narrationKey, hasNarrationStart, hasNarrationRepeat,
            hasNarrationEnd)
        {
            this.buildingItem = buildingItem;

            SetDescription();
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (!narrationFinished)
            {
                return SubTaskStatus.ToDo;
            }
            
            return SubTaskStatus.Fulfilled;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
        }

        private void OnNarrationStopped(Narration narration)
        {
            // With a null narrationKey the expected voiceover is just _start, so a key must be set
            // for this subtask to complete.
            if (narration.Voiceover == narrationKey + "_start")
            {
                narrationFinished = true;
            }
        }

        public override SavedSubTaskState GetSavedState() => new NoticeItemInConstructionMenuSubTaskState(this);

        [System.Serializable]
        public class NoticeItemInConstructionMenuSubTaskState : SavedAbstractNarrationSubTaskState
        {
            #region Private fields

            private string buildingItemId = null!;
            
            private bool narrationFinished;

            #endregion

            #region Constructors, Destructors

            private NoticeItemInConstructionMenuSubTaskState()
            {
            }

            public NoticeItemInConstructionMenuSubTaskState(NoticeItemInConstructionMenuSubTask item) : base(item)
            {
                narrationFinished = item.narrationFinished;
                buildingItemId = item.buildingItem.Id;
            }
            #endregion

            public override SubTask Load()
            {
                // Resolves the item from its saved id through the building item repository before
                // rebuilding the subtask.
                var buildingItem = Ctx.Deps.BuildingItemRepository.GetItem(buildingItemId);

                var subtask = new NoticeItemInConstructionMenuSubTask(buildingItem);
                subtask.narrationFinished = narrationFinished;

                LoadBase(subtask);
                return subtask;
            }
        }
    }
}
