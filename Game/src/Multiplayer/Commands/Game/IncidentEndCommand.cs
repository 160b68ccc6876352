/*
 * Ends an area weather incident by id: it drops the record from the DisruptionsController, swaps
 * its banner for the matching "cleared" text, and refreshes the maintenance overlay.
 */
using Game.Context;
using Game.Maintenance;
using Game.Maintenance.Incidents;
using Mirror;

namespace Multiplayer.Commands.Game
{
    [CommandName("incidentEnd")]
    public class IncidentEndCommand : AbstractCommand
    {
        public string IncidentId;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            // A null id is sent as an empty string, which Validate on the receiver then rejects.
            writer.WriteString(IncidentId ?? "");
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            IncidentId = reader.ReadString();
        }

        public override bool Validate() => !string.IsNullOrEmpty(IncidentId);

        public override void Run()
        {
            // If the disruption system is not a DisruptionsController, the command does nothing at
            // all.
            DisruptionsController controller = Ctx.Deps.DisruptionSystem as DisruptionsController;
            if (controller == null) return;

            // The record is fetched before removal because its Mode and ActivePanel are still
            // needed afterwards.
            ActiveAreaIncident incident = controller.GetAreaIncident(IncidentId);
            controller.RemoveAreaIncident(IncidentId);
            // Removal runs even for an unknown id; only the notification and the overlay refresh
            // are skipped.
            if (incident == null) return;

            string clearedBody = incident.Mode == WeatherMode.Critical
                ? IncidentStrings.SevereWeatherCleared()
                : IncidentStrings.BadWeatherCleared();

            IncidentNotifier.ShowCleared(incident.ActivePanel, clearedBody);
            Ctx.Deps.MaintenanceOverlayController?.RefreshOverlay();
        }

        public override string ToString() => $"IncidentEndCommand id={IncidentId}";
    }
}
