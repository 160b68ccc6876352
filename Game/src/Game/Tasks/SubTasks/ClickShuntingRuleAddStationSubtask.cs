/*
 * Guides the player to add a given station to the shunting rule of a given semaphore. While a
 * board selection is active it tags the station's board object; otherwise it tags the Add Stations
 * button on that semaphore's rule view. The step is fulfilled once the cached rule placeable lists
 * the station, and is done when the principal goal is met. No state is saved.
 */
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ClickShuntingRuleAddStationSubtask : SubTask
    {
        private readonly Semaphore semaphore;
        private readonly Station station;
        private GameObject addStationButton;
        private ShuntingRulePlaceable shuntingRulePlaceable;

        protected override string LsKey => "subtask_shunting_rule_add_station";

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;


        public override IFocusable GameBoardAreaToTag
            => Ctx.Deps.SelectionController.SelectionActive ? station.BoardObject : null;

        public override GameObject UiElementToTag
        {
            get
            {
                // During a selection the UI tag is suppressed so that only the board object is
                // marked, and the cached placeable keeps its previous value.
                if (Ctx.Deps.SelectionController.SelectionActive) return null;
                shuntingRulePlaceable =
                    Ctx.Deps.PlaceableController.GetPlaceablesOfType<ShuntingRulePlaceable>()
                        .FirstOrDefault(placeable => placeable.Signal == semaphore);
                // The button comes from the rule view on the placeable found above. With no
                // placeable, the chain yields null.
                addStationButton = shuntingRulePlaceable
                    ?.GameObject.GetComponent<ShuntingRuleView>().AddStationsButton.gameObject;
                return (addStationButton == null) ? null : addStationButton;
            }
        }

        public ClickShuntingRuleAddStationSubtask(Semaphore semaphore, Station station)
        {
            this.semaphore = semaphore;
            this.station = station;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // This reads the placeable cached by UiElementToTag, so a rule is seen only after that
            // getter has found one. A null placeable counts as not containing the station.
            if (shuntingRulePlaceable?.Stations.Contains(station) ?? false)
                return SubTaskStatus.Fulfilled;
            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}
