namespace Game.Placeables
{
    /// <summary>
    /// A focus-view placeable that is moved to a free spot, clear of the placeables already on
    /// screen.
    /// </summary>
    public interface IFocusViewCollisionDynamicPlaceable
    {
    }
}
