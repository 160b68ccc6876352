
/*
 * Four rates of degradation, with Off first so it has the default value 0.
 */
namespace Game.Level
{
  public enum DegradationSpeed
  {
    Off,
    Slow,
    Normal,
    Fast
  }
}
