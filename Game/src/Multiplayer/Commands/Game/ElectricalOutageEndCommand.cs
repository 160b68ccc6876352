/*
 * Ends an electrical outage incident on each peer, identified by its id. Run finds the recorded
 * outage and restores each affected sensor to the malfunction state saved when the outage started.
 * It then removes the outage record and shows the cleared notice on the incident's active panel.
 */
using Game.Context;
using Game.Maintenance;
using Game.Maintenance.Incidents;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game;

[CommandName("electricalOutageEnd")]
public class ElectricalOutageEndCommand : AbstractCommand
{
    public string IncidentId = null!;

    /// <summary>
    /// A null id is written as an empty string, which Validate rejects on the receiving side.
    /// </summary>
    public override void NetworkSerialize(NetworkWriter writer) => writer.Write(IncidentId ?? "");
    public override void NetworkDeserialize(NetworkReader reader) => IncidentId = reader.ReadString();

    public override bool Validate() => !string.IsNullOrEmpty(IncidentId);

    public override void Run()
    {
        var disruptions = Context.Ctx.Deps.DisruptionSystem as DisruptionsController;
        if (disruptions == null)
        {
            return;
        }

        var entry = disruptions.GetSensorOutage(IncidentId);
        if (entry == null)
        {
            return; // already expired locally on this peer
        }

        if (entry.SensorSnapshots != null)
        {
            foreach (var kvp in entry.SensorSnapshots)
            {
                // Sensors return to their snapshot value rather than to false, so a sensor that
                // was already malfunctioning before the outage stays malfunctioning.
                kvp.Key?.SetMalfunctioned(kvp.Value);
            }
        }

        disruptions.RemoveSensorOutage(IncidentId);
        IncidentNotifier.ShowCleared(entry.ActivePanel, IncidentStrings.ElectricalCleared());
    }

    public override string ToString() => $"ElectricalOutageEndCommand id={IncidentId}";
}
