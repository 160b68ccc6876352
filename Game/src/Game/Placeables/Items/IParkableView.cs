/*
 * Views that can be parked and unparked.
 */
namespace Game.Placeables.Items
{
  public interface IParkableView
  {
    void Park();
    void Unpark();
  }
}
