/*
 * Weather severity (Bad, Critical) and where an in-network delay happens, mid-stop or mid-route.
 */
namespace Game.Maintenance.Incidents
{
  public enum WeatherMode
  {
    Bad,
    Critical
  }

  public enum InNetworkDelayKind
  {
    MidStop,
    MidRoute
  }
}
