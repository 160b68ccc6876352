/*
 * Contract for the disruption system. It answers whether a disruption may happen now, is told when
 * one has occurred, and reports the current frequency. It also supplies incident-based speed
 * factors per connection and breakdown multipliers per node, and has a hook that marks area
 * incident membership dirty.
 */
using Game.Maintenance.Incidents;
using Game.Railroad;
using Serilog;
using UnityEngine;

namespace Game.Maintenance
{
  public interface IDisruptionSystem
  {
    bool ShouldAllowDisruption();
    void NotifyDisruptionOccurred();
    DisruptionFrequency CurrentFrequency { get; }
    bool AreDisruptionsOff();

    float GetIncidentSpeedFactor(Railroad.Connection connection);

    float GetIncidentBreakdownMultiplier(Railroad.Node node);

    void MarkAreaIncidentMembershipDirty();
  }
}
