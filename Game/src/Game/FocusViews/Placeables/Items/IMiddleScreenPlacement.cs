namespace Game.FocusViews.Placeables.Items
{
    /// <summary>
    /// A dynamic focus-view placeable whose free spot is searched from the top centre of the
    /// screen rather than from its own position.
    /// </summary>
    public interface IMiddleScreenPlacement
    {
    }
}
