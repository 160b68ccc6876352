/*
 * Names the three connector variants: highlighted, error and default.
 */
namespace Game.Building.Connector
{
    public enum ConnectorType
    {
        Highlight,
        Error,
        Default
    }
}
