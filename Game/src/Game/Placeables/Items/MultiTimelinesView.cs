/*
 * Board component with no members beyond those of BoardPlaceable.
 */
namespace Game.Placeables.Items
{
    public class MultiTimelinesView : BoardPlaceable
    {
    }
}
