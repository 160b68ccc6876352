using System.Linq;
using Game.Board;
using Game.Building.RelaySensor;
using Game.Building.RelaySensor.FocusView;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ClickConfigurableRouteViewSubtask : SubTask
    {
        private readonly Track connection;
        private ConfigurableRouteView configurableRouteView;
        private ConfigurableRoutePlaceable configurableRoutePlaceable;

        protected override string LsKey => "subtask_click_route_destination_view";

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                configurableRoutePlaceable =
                    Ctx.Deps.PlaceableController.GetPlaceablesOfType<ConfigurableRoutePlaceable>()
                        .FirstOrDefault(placeable => placeable.Connection == connection);
                configurableRouteView = configurableRoutePlaceable
                    ?.GameObject.GetComponent<ConfigurableRouteView>();
                return (configurableRouteView == null) ? null : configurableRouteView.gameObject;
            }
        }

        public ClickConfigurableRouteViewSubtask(Track connection)
        {
            this.connection = connection;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // A null cached placeable counts as not chosen.
            if (configurableRoutePlaceable?.Chosen ?? false)
                return SubTaskStatus.Fulfilled;
            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}
