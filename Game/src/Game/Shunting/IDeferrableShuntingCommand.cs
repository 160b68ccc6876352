namespace Game.Shunting
{
    /// <summary>
    /// A shunting command that may have to wait: while its Trigger returns false, the shunting
    /// circuit keeps retrying it every tick.
    /// </summary>
    public interface IDeferrableShuntingCommand : IShuntingCommand
    {
    }
}
