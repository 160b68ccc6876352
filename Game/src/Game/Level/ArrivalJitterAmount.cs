/*
 * Four levels of arrival jitter, from Off up to High, where Off is 0 and so the enum default.
 */
namespace Game.Level
{
  public enum ArrivalJitterAmount
  {
    Off,
    Subtle,
    Normal,
    High
  }
}
