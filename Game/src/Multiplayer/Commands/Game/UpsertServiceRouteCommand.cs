/*
 * Network command that puts one service route on a maintenance depot and refreshes the open route
 * windows for that depot. The depot travels by name and the route as a saved snapshot. Validate
 * resolves the name through the node repository when Depot is unset, and rejects a missing or
 * destroyed depot and a route without a Uuid. Run converts the snapshot and adds it to the depot.
 * RefreshOpenRoutesWindows is internal and static, so it is usable without a command instance.
 */
using Game;
using Game.Context;
using Game.Maintenance.Routes;
using Mirror;
using Utils.Extensions;
using UnityEngine;

namespace Multiplayer.Commands.Game
{
    /// <summary>
    /// Insert-or-update a single service route on a depot.
    /// The route travels with its Uuid.
    /// </summary>
    [CommandName("upsertServiceRoute")]
    public class UpsertServiceRouteCommand : AbstractCommand
    {
        public MaintenanceDepot Depot;
        public SavedServiceRoute Route;

        /// <summary>
        /// Filled only by deserialization, and used by Validate to find the depot.
        /// </summary>
        private string depotName;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            // Writes the live depot's name when Depot is set, otherwise the name kept from
            // deserialization.
            writer.WriteString(Depot?.Name ?? depotName);
            writer.WriteSavedServiceRoute(Route);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            depotName = reader.ReadString();
            Route = reader.ReadSavedServiceRoute();
        }

        public override bool Validate()
        {
            // Depot is null after deserialization because only the name travels. The as cast
            // leaves it null when the named node is not a MaintenanceDepot.
            if (Depot == null)
            {
                var node = Ctx.Deps.NodeRepository.GetNodeByName(depotName);
                Depot = node as MaintenanceDepot;
            }

            if (Depot == null || Depot.Destroyed)
            {
                return false;
            }

            // A null route or one whose Uuid is null or empty is refused before Run.
            if (Route == null || string.IsNullOrEmpty(Route.Uuid))
            {
                return false;
            }

            return true;
        }

        public override void Run()
        {
            Depot.AddRoute(Route.ToServiceRoute());

            // Refresh any open route configuration windows bound to this depot.
            RefreshOpenRoutesWindows(Depot);
        }

        /// <summary>
        /// Refresh every open routes configuration placeable bound to <paramref name="depot"/>.
        /// </summary>
        internal static void RefreshOpenRoutesWindows(MaintenanceDepot depot)
        {
            var placeables = Ctx.Deps.PlaceableController.GetPlaceablesOfType<
                global::Game.FocusViews.Placeables.Configuration.MaintenanceDepotRoutesConfigurationPlaceable>();
            foreach (var placeable in placeables)
            {
                // Compared by reference, so only windows bound to this exact depot object are
                // refreshed, not ones holding another depot with the same name.
                if (ReferenceEquals(placeable.Depot, depot))
                {
                    placeable.Refresh();
                }
            }
        }
    }
}
