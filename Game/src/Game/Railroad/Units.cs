namespace Game.Railroad
{
    /// <summary>
    /// Unit factors into the model's units; speeds are kept in m/s, so 80 km/h is
    /// KilometersPerHour * 80 = 22.2 m/s.
    /// </summary>
    public static class Units
    {
        public const float KilometersPerHour = 1f / 3.6f;
    }
}
