/*
 * A builder that is also a construction worker and holds a settable azimuth angle for the point it
 * places.
 */
namespace Game.Building
{
  public interface IDirectionalPointBuilder : IBuilder, IConstructionWorker
  {
    float Azimuth { get; set; }
  }
}
