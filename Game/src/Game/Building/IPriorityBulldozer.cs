namespace Game.Building
{
    /// <summary>
    /// A bulldozer that wins over the others found at the same grid cell or mouse point.
    /// </summary>
    public interface IPriorityBulldozer : IBulldozer
    {
    }
}
