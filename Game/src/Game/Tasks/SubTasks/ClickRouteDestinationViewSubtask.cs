/*
 * Tags the route-destination view bound to one track connection, and counts as fulfilled once that
 * placeable is adding stations. The caller supplies the localization key. The UiElementToTag
 * getter refreshes the cached placeable that EvaluateState reads, so the status can change only
 * after the tag has been queried. No state is saved.
 */
using System.Linq;
using Game.Board;
using Game.FocusViews.RoutingSensor;
using Game.Railroad;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Tasks.SubTasks
{
    public class ClickRouteDestinationViewSubtask : SubTask
    {
        private readonly Track connection;
        private RouteDestinationView routeDestinationView;
        private RouteDestinationPlaceable routeDestinationPlaceable;

        protected override string LsKey { get; }

        public override bool SuspendedByPreceding => true;

        public override IFocusable GameBoardAreaToTag => null;

        public override GameObject UiElementToTag
        {
            get
            {
                // The placeable is refreshed on every read, and no match clears the cache to null.
                routeDestinationPlaceable =
                    Context.Ctx.Deps.PlaceableController.GetPlaceablesOfType<RouteDestinationPlaceable>()
                        .FirstOrDefault(placeable => placeable.Connection == connection);
                routeDestinationView = routeDestinationPlaceable
                    ?.GameObject.GetComponent<RouteDestinationView>();
                return (routeDestinationView == null) ? null : routeDestinationView.gameObject;
            }
        }

        public ClickRouteDestinationViewSubtask(Track connection, string lsKey)
        {
            this.connection = connection;
            LsKey = lsKey;
            SetDescription();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (routeDestinationPlaceable?.AddingStations ?? false)
                return SubTaskStatus.Fulfilled;
            return SubTaskStatus.ToDo;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}
