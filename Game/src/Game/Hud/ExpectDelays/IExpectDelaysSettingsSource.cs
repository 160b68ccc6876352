/*
 * Reads and writes the expect-delays settings: an on/off switch, four graded levels for disruption
 * frequency, degradation speed, starting degradation and arrival jitter, a flag set of enabled
 * incident kinds and a construction-time toggle, with DlcOwned read-only.
 */
using Game.Level;
using Game.Maintenance;
using UnityEngine;
using UnityEngine.Localization;

namespace Game.Hud.ExpectDelays
{
  public interface IExpectDelaysSettingsSource
  {
    bool DlcOwned { get; }
    bool ExpectDelaysEnabled { get; set; }
    DisruptionFrequency DisruptionFrequency { get; set; }
    DegradationSpeed DegradationSpeed { get; set; }
    StartingDegradation StartingDegradation { get; set; }
    ArrivalJitterAmount ArrivalJitterAmount { get; set; }
    /// <summary>
    /// A flags value, so several incident kinds can be enabled at once.
    /// </summary>
    RandomIncidentTypes EnabledIncidents { get; set; }
    bool ConstructionTimeEnabled { get; set; }
  }
}
