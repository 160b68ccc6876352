/*
 * Sets the canvas scaler's scaleFactor from UiScalingUtils.GetUiScale. When newUI is set, the
 * value is also multiplied by UICorrectionFactor. It recomputes on SettingsChanged while enabled.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud
{
    [RequireComponent(typeof(CanvasScaler))]
    public class OurUiScaler : MonoBehaviour
    {
        [SerializeField] private CanvasScaler uiCanvasScaler;
        [SerializeField] private bool newUI = false;

        /// <summary>
        /// Static, so one value is shared by all instances. With it at 1.25, a UI scale of 1.2
        /// becomes 1.5 on newUI canvases.
        /// </summary>
        public static float UICorrectionFactor = 1.25f;

        private void Awake()
        {
            if (uiCanvasScaler is null)
            {
                // RequireComponent guarantees a CanvasScaler on this object to fall back on.
                uiCanvasScaler = GetComponent<CanvasScaler>();
            }
            UpdateUiScale();
        }

        private void OnEnable()
        {
            Ctx.Deps.EventManager.SettingsChanged += UpdateUiScale;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.SettingsChanged -= UpdateUiScale;
        }

        public void UpdateUiScale()
        {
            if (newUI)
                uiCanvasScaler.scaleFactor = UiScalingUtils.GetUiScale() * UICorrectionFactor;
            else
                uiCanvasScaler.scaleFactor = UiScalingUtils.GetUiScale();
        }
    }
}
