/*
 * Exposes an object's build or demolition state and whether it is operational, and advances its
 * construction timer by elapsed time.
 */
namespace Game.Railroad
{
  /// <summary>
  /// Backed by a byte, with None as 0.
  /// </summary>
  public enum ConstructionState : byte
  {
    None,
    Building,
    Demolishing,
  }

  public interface IConstructible
  {
    ConstructionState ConstructionState { get; }
    bool IsConstructionInProgress { get; }
    bool IsOperational { get; }
    void TickConstructionTimer(float deltaTime);
  }
}
