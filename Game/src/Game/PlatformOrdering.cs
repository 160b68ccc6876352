/*
 * Two ways to order platforms: by board layout or numerically.
 */
namespace Game
{
  public enum PlatformOrdering
  {
    /// <summary>
    /// Explicit values keep each member's number fixed even if the members are reordered.
    /// </summary>
    Board = 0,
    Numeric = 1,
  }
}
