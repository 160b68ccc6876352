
/*
 * Four starting degradation levels, with Off first and so the enum default.
 */
namespace Game.Level
{
  public enum StartingDegradation
  {
    Off,
    Low,
    Normal,
    High
  }
}
