/*
 * Links a connection to its platform and tells whether it is assigned as one.
 */
namespace Game.Railroad
{
    public interface IPlatformConnection
    {
        Platform Platform { get; }
        bool IsAssignedAsPlatform { get; }
        Connection PlatformConnection { get; }
    }
}
