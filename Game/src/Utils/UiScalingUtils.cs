using UnityEngine;

namespace Utils
{
    /// <summary>
    /// The UI scale setting is kept as a slider value (15..100, 50 = normal size on a Full HD
    /// screen). The canvas scale factor grows with the screen diagonal, so the UI keeps its share
    /// of larger screens.
    /// </summary>
    public static class UiScalingUtils
    {
        private const float NormalSetting = 50f;
        private const float MinSetting = 15f;
        private const float MaxSetting = 100f;
        private static readonly float FullHdDiagonal = Mathf.Sqrt(1920f * 1920f + 1080f * 1080f);

        /// <summary>Screen diagonal relative to Full HD, e.g. 2 on a 4K screen.</summary>
        public static float GetUiScaleFactor()
        {
            float diagonal = Mathf.Sqrt((float)Screen.width * Screen.width + (float)Screen.height * Screen.height);
            return diagonal > 0 ? diagonal / FullHdDiagonal : 1f;
        }

        /// <summary>The canvas scale factor for the player's setting on this screen.</summary>
        public static float GetUiScale()
        {
            return Game.PlayerSettings.GetUiScale() / NormalSetting * GetUiScaleFactor();
        }

        /// <summary>
        /// The normal setting, made smaller where the screen is shorter than 720 pixels so the
        /// whole UI still fits.
        /// </summary>
        public static float GetUiScaleSafeDefault()
        {
            float fit = Screen.height > 0 ? NormalSetting * Screen.height / 720f / GetUiScaleFactor() : NormalSetting;
            return Mathf.Clamp(Mathf.Min(NormalSetting, fit), MinSetting, MaxSetting);
        }
    }
}
