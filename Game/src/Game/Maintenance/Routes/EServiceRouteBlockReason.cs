/*
 * Reasons a service route can be blocked: no loco, a busy outlet, an unresolvable route or a
 * failed dispatch.
 */
namespace Game.Maintenance.Routes
{
  public enum EServiceRouteBlockReason
  {
    NoLoco,
    OutletBusy,
    Unresolvable,
    DispatchFailed
  }
}
