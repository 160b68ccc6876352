/*
 * Tutorial step that is fulfilled once the route configuration for a given track connection lists
 * a given station. It tags that station on the board and saves no state.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.FocusViews.RoutingSensor;
using Game.Railroad;
using Game.Shunting;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class AddStationToRoutingTableSubtask : SubTask
    {
        private readonly Track connection;
        private readonly Station station;
        
        private RouteConfigurationPlaceable routeConfigurationPlaceable;
        
        public AddStationToRoutingTableSubtask(
            Track connection,
            Station station,
            string lsKey = null
        )
        {
            this.connection = connection;
            this.station = station;
            LsKey = lsKey;
            
            SetDescription();
        }

        protected override string LsKey { get; }

        public override IFocusable GameBoardAreaToTag => station.BoardObject;

        public override GameObject UiElementToTag => null;

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            // Looked up again on every evaluation, so a placeable created or removed since the
            // last check is noticed. Only the first placeable for this connection is considered.
            routeConfigurationPlaceable = Ctx
                .Deps.PlaceableController.GetPlaceablesOfType<RouteConfigurationPlaceable>()
                .FirstOrDefault(placeable => placeable.Connection == connection);

            // Having no matching placeable counts the same as the station being absent from the
            // list.
            if (!(routeConfigurationPlaceable?.Stations.Contains(station) ?? false))
            {
                return SubTaskStatus.ToDo;
            }

            return SubTaskStatus.Fulfilled;
        }

        public override SavedSubTaskState GetSavedState()
        {
            return null;
        }
    }
}
