/*
 * Holds the action list shown by an action wheel. Assigning a new list refreshes the board
 * placeable so its segments are rebound; changing the existing list in place does not trigger that
 * refresh.
 */
using System.Collections.Generic;
using Game.Building;
using Game.Placeables.Items;

namespace UIElements.ActionWheel
{
    public class ConstructionActionWheelPlaceable : ReferencedPlaceable, IActionWheelPlaceable
    {
        public List<IExecutableAction> ConstructionActions
        {
            get => constructionActions;
            set
            {
                constructionActions = value;
                BoardPlaceable.Refresh();
            }
        }

        private List<IExecutableAction> constructionActions = new List<IExecutableAction>();

        public ConstructionActionWheelPlaceable(BoardPlaceable boardPlaceable)
            : base(boardPlaceable)
        {
        }
    }
}
