/*
 * Gives a placeable configuration its category; PlaceableCategory defines only Hidden.
 */
namespace Game.Placeables
{
    public interface IPlaceableConfiguration
    {
        PlaceableCategory Category { get; }
    }
}
