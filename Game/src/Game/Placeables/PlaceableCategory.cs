/*
 * Categories for placeable configurations; Hidden is the only value defined.
 */
namespace Game.Placeables
{
    public enum PlaceableCategory
    {
        Hidden
    }
}
