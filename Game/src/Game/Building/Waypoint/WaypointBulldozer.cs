/*
 * Adds one demolition rule to the standard sensor bulldozer: a waypoint whose station is still
 * referenced by schedules cannot be removed. The check runs only after the base evaluation allows
 * bulldozing, and when it applies it replaces both the permission and the message.
 */
#nullable enable

using Game.Contract;
using Game.Railroad;

namespace Game.Building.Waypoint {
    public class WaypointBulldozer : Sensor.SensorBulldozer<BoardWaypoint, WaypointItem> {
        private Utils.CachedLocalizedString? cantBulldozeReferencedMessage;

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        private Utils.CachedLocalizedString CantBulldozeReferencedMessage =>
            this.cantBulldozeReferencedMessage ??= new(
                Context.Ctx.Deps.LocalizationController.UiTableReference,
                "cant_bulldoze_waypoint_in_use"
            );

        public override void Reevaluate() {
            base.Reevaluate();
            if (!this.canBulldoze) {
                return;
            }

            var waypoint = this.ModelObject as Game.Building.Waypoint.Waypoint;
            // A waypoint with no station, or one whose station no schedule references, keeps the
            // base result.
            if (waypoint == null || waypoint.Station == null) {
                return;
            }
            if (!Game.Building.Waypoint.Waypoint.IsReferencedBySchedules(waypoint.Station)) {
                return;
            }

            this.canBulldoze = false;
            this.cantBulldozeMessage = this.CantBulldozeReferencedMessage;
        }
    }
}
