namespace Game.Placeables.Items
{
    public interface ModelObjectPlaceable
    {
        /// <summary>
        /// Constrained to classes; the caller names the expected model type.
        /// </summary>
        T ModelObject<T>() where T : class;
    }
}
