/*
 * A single fixed-step update hook that implementing controllers provide under the MpEnabled name.
 */
namespace Game.Controller
{
  public interface IMpEnabledController
  {
    void MpEnabledFixedUpdate();
  }
}
