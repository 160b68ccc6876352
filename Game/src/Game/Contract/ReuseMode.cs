/*
 * Five reuse modes, pairing arrive or reuse with exit, keep or disappear.
 */
namespace Game.Contract
{
    public enum ReuseMode
    {
        ARRIVE_EXIT,
        ARRIVE_KEEP,
        REUSE_EXIT,
        REUSE_KEEP,
        ARRIVE_DISAPPEAR,
    }
}
