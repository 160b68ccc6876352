/*
 * Enumerates a board object's display states: selection, route-destination and purchase
 * highlighting, ghost, hidden, disabled.
 */
namespace Game.Board
{
    public enum VisualState
    {
        Normal,
        Selected,
        PossibleRouteDestination,
        PossibleToBuy,
        HighlightedForSelection,
        HighlightedForRouteDestination,
        HighlightedForBuy,
        Ghost,
        Hidden,
        Disabled        // greyed out
    }
}
