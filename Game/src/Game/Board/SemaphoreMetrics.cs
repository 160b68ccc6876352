namespace Game.Board
{
    /// <summary>
    /// Sprite offsets for semaphores, in sprite pixels where 100 px equals 1 Unity unit.
    /// </summary>
    public static class SemaphoreMetrics
    {
        /// How many units (pixel in the original sprite asset, where 100 px = 1 Unity unit) you need to raise a semaphore to make it look
        /// like it's elevated off the ground and not put directly into the ground.
        public const float SemaphoreElevation = .15f;

        /// <summary>
        /// x offset of the red glow from the track middle for manually placed semaphores; 22.4 px
        /// is 0.224 units.
        /// </summary>
        public const float GlowOffsetXManual = 22.4f;

        // x offset of the red glow from middle of the track (perpendicular to the track) for semaphores next to a track (in trackaccessoryparts converter)
        public const float GlowOffsetXAuto = 24.6f;
    }
}
