/*
 * Defines five disruption frequency levels, from Off to Relentless, and seven kinds of disruption.
 */
using Game.Level;
using Serilog;

namespace Game.Maintenance
{
  public enum DisruptionFrequency
  {
    Off,
    Rare,
    Normal,
    Frequent,
    Relentless
  }

  public enum DisruptionType
  {
    TrackDefect,
    SwitchMalfunction,
    SignalMalfunction,
    TrainBreakdown,
    LateBorderArrival,
    SensorMalfunction,
    AutoBlockMalfunction
  }
}
