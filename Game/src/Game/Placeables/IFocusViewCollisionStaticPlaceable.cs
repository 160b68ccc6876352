namespace Game.Placeables
{
    /// <summary>
    /// A focus-view placeable that stays where it is placed; its screen rectangle is registered
    /// so that dynamic placeables avoid it.
    /// </summary>
    public interface IFocusViewCollisionStaticPlaceable
    {
    }
}
