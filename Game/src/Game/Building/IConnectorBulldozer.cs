namespace Game.Building
{
    /// <summary>
    /// A bulldozer that removes a connector section dragged from an origin to a destination cell.
    /// </summary>
    public interface IConnectorBulldozer : IBulldozer, IConnectorConstructionWorker
    {
    }
}
