namespace Game.Building
{
    /// <summary>
    /// A builder that lays a connector in several stages, so it stays the acting builder while a
    /// multi-stage construction is in progress.
    /// </summary>
    public interface IConnectorBuilder : IBuilder, IConnectorConstructionWorker
    {
    }
}
