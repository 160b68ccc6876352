// Stand-in for Unity (UnityEngine): Screen, Resolution and FullScreenMode; a window size that is kept, nothing is shown. Unity is not on these machines; see README.
using System;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        private static readonly Resolution Display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width { get; private set; } = Display.width;
        public static int height { get; private set; } = Display.height;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        public static Resolution currentResolution => Display;

        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = Display.refreshRate },
            new Resolution { width = 1600, height = 900, refreshRate = Display.refreshRate },
            Display
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Width and height take the new values at once, while Unity applies a resolution
            // change only once the current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }
    }
}
