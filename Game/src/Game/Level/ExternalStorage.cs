/*
 * Names the two external backends, Steam Workshop and mod.io, that levels are uploaded to.
 */
namespace Game.Level
{
    public enum ExternalStorage
    {
        SteamWorkshop, ModIo
    }
}
