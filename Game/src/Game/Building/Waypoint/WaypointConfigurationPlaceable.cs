/*
 * Backs the waypoint configuration focus view with the waypoint it edits. Renames and color
 * changes are not applied here; they are sent as commands through the command controller, and only
 * the name is validated first. The class also finds the rejectable contracts that include the
 * waypoint's station, totals their reject penalties and rejects them on request.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.Placeables;
using Game.Railroad;
using Multiplayer.Commands.Game;

namespace Game.Building.Waypoint {
    public class WaypointConfigurationPlaceable :
        Placeable.TrackAccessoryConfigurationPlaceable,
        IFocusViewCollisionDynamicPlaceable {
        public override bool UsingCanvas => true;

        public Game.Building.Waypoint.Waypoint Waypoint { get; }

        public string WaypointName => this.Waypoint.Station.Name;

        public int StationColorIndex => this.Waypoint.Station.StationColorIndex;

        public WaypointConfigurationPlaceable(Game.Building.Waypoint.Waypoint waypoint) : base(
            waypoint,
            null,
            "Assets/Prefabs/Placeables/Focus Views/Waypoint Configuration View.prefab"
        ) {
            this.Waypoint = waypoint;
        }

        /// <summary>
        /// The return value says whether the name was accepted, not whether the rename has
        /// happened. The name is trimmed first, so "  Hub  " becomes "Hub". Null, empty and
        /// whitespace-only names return false, as does a name another station already uses.
        /// </summary>
        public bool RenameWaypoint(string name) {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name)) {
                return false;
            }
            // An unchanged name reports success without sending a command, so the repository
            // lookup below never rejects the station's own name.
            if (name == this.Waypoint.Station.Name) {
                return true;
            }
            if (Context.Ctx.Deps.StationRepository.ContainStation(name)) {
                return false;
            }

            var command = new RenameStationCommand {
                Station = this.Waypoint.Station,
                NewName = name,
            };
            Context.Ctx.Deps.CommandController.SendCommand(command);
            return true;
        }

        public void SetWaypointColor(int selectedStationColorIndex) {
            var command = new SetStationColorCommand {
                Station = this.Waypoint.Station,
                ColorIndex = selectedStationColorIndex,
            };
            Context.Ctx.Deps.CommandController.SendCommand(command);
        }

        /// <summary>
        /// All rejectable contracts that reference this waypoint's station.
        /// A station is "in contracts" if it appears in Contract.Stations.
        /// </summary>
        public List<global::Game.Contract.Contract> RelatedContracts =>
            RelatedContractsOf(Context.Ctx.Deps.ContractController.Contracts, this.Waypoint.Station).ToList();

        /// <summary>
        /// Filters lazily. RelatedContracts turns the result into a list.
        /// </summary>
        public static IEnumerable<global::Game.Contract.Contract> RelatedContractsOf(
            IEnumerable<global::Game.Contract.Contract> contracts,
            Station station
        ) {
            return contracts.Where(c => c.IsRejectable && c.Stations.Contains(station));
        }

        public static long RelatedContractsCost(IEnumerable<global::Game.Contract.Contract> relatedContracts) {
            // Adds up RejectPenalization as a long, and an empty sequence gives 0. For example,
            // penalties of 1000 and 2500 total 3500.
            return relatedContracts.Sum(c => c.RejectPenalization);
        }

        public void CancelRelatedContracts() {
            // RelatedContracts builds a new list before the loop starts, so rejecting contracts
            // inside the loop cannot change the sequence being iterated.
            foreach (var contract in this.RelatedContracts) {
                Context.Ctx.Deps.ContractController.Reject(contract);
            }
        }
    }
}
