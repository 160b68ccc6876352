/*
 * One random incident category: it reports its flag, whether it may fire now, fires with a
 * context, and ticks its resolution against the current time.
 */
using System;

namespace Game.Maintenance.Incidents
{
  /// <summary>
  /// One random-incident type.
  /// </summary>
  public interface IIncidentModule
  {
    RandomIncidentTypes Type { get; }
    bool CanFire();
    void Fire(IncidentFireContext ctx);
    void TickResolution(TimeSpan now);
  }
}
