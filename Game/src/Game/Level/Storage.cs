/*
 * Names the storage locations a level can come from, including Unused and Unknown.
 */
namespace Game.Level
{
    public enum Storage
    {
        Main,
        Community,
        Steam,
        ModIo,
        Tutorial,
        Test,
        Unused,
        Unknown,
    }
}
