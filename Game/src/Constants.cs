/// <summary>
/// Shared constant sets. GameSpeed is the speed index sent with TimeSpeedChanged; Paused is 0 like
/// TimeController.PauseMultiplier, then one value per speed button in rising order.
/// </summary>
public static class Constants
{
    public static class Enums
    {
        public enum GameSpeed
        {
            Paused,
            Normal,
            Fast,
            TooFast,
            SuperFast
        }
    }
}
