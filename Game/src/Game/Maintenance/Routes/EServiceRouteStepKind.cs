/*
 * Step kinds in a service route: route to a point, reverse, exit via a sink, and re-enter.
 */
namespace Game.Maintenance.Routes
{
  public enum EServiceRouteStepKind
  {
    RouteTo,
    Reverse,
    ExitViaSink,
    ReenterAt
  }
}
