/*
 * Maps each degradation speed to a scale factor, 0 for Off up to 2 for Fast; unlisted values get
 * 1.
 */
namespace Game.Level
{
    public static class DegradationSpeedExtensions
    {
        public static float Multiplier(this DegradationSpeed speed) => speed switch
        {
            DegradationSpeed.Off => 0f,
            DegradationSpeed.Slow => 0.5f,
            DegradationSpeed.Normal => 1f,
            DegradationSpeed.Fast => 2f,
            _ => 1f,
        };
    }
}
