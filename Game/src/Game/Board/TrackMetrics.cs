/*
 * Holds fixed widths and text offsets for tracks, track lines, platform labels and auto-block
 * labels.
 */
namespace Game.Board
{
    public static class TrackMetrics
    {
        public const float TrackWidth = 8f;
        public const float TrackLineWidth = 26f;
        public const float TrackLineWidthScaled = 35f;
        public const float PlatformTextOffset = 20f;
        public const float AutoBlockTextOffset = 36f;
    }
}
