/*
 * Drives one HUD speed button. The serialized ordinal picks a speed, and that speed's multiplier
 * is passed to the primary tooltip's localization. It is refreshed on every settings change. Each
 * frame the button is enabled only while time is not stopped and the speed fits the controller's
 * speed constraint, and the tooltips are switched to explain why a disabled button is disabled.
 */
using Game.Context;
using Game.Hud;
using UIElements;
using UnityEngine;

namespace Game.Time
{
    public class TimeButton : MonoBehaviour
    {
        [Header("New UI")] [SerializeField] private NormalButton changeTimeButton;

        [Header("Tooltips")] [SerializeField] private Tooltip primaryTooltip;
        [SerializeField] private Tooltip disabledBySpeedConstraintTooltip;
        [SerializeField] private Tooltip disabledByGameTooltip;

        /// <summary>
        /// Read by TimeMultiplier: 0 is pause, 1 is normal speed, 2 to 4 are the speeds taken from
        /// player settings.
        /// </summary>
        [Header("Config")] [SerializeField] private int timeSpeedOrdinal;

        /// <summary>
        /// Resolved on every read, so changes to speeds 2 to 4 in settings apply without any cached
        /// value.
        /// </summary>
        private float TimeMultiplier
        {
            get
            {
                return timeSpeedOrdinal switch
                {
                    0 => TimeController.PauseMultiplier,
                    1 => 1f,
                    2 => PlayerSettings.GetTimeSpeed2Multiplier(),
                    3 => PlayerSettings.GetTimeSpeed3Multiplier(),
                    4 => PlayerSettings.GetTimeSpeed4Multiplier()
                };
            }
        }

        private void Awake()
        {
            Ctx.Deps.EventManager.SettingsChanged += UpdateData;
            // Run once up front so the tooltip has its parameter before any settings event fires.
            UpdateData();
        }

        private void OnDestroy()
        {
            Ctx.Deps.EventManager.SettingsChanged -= UpdateData;
        }

        private void UpdateData()
        {
            primaryTooltip.LocalizationParameters = new object[] { TimeMultiplier };
        }

        private void Update()
        {
            var timeSpeedConstraint = Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint;
            // A null constraint allows every speed; with a constraint of 10, a 3x or 10x button
            // stays enabled and a 25x one is disabled.
            var isWithinConstraint = timeSpeedConstraint == null || timeSpeedConstraint >= TimeMultiplier;

            var interactable = !Ctx.Deps.GameControllers.TimeController.Stopped && isWithinConstraint;

            // Acts only when the state flips, so the button setter and highlight are not hit every
            // frame.
            if (interactable != changeTimeButton.Interactable)
            {
                changeTimeButton.Interactable = interactable;
                primaryTooltip.enabled = interactable;
                // A re-enabled button that is flagged to stay highlighted gets its highlight
                // applied again.
                if (interactable && changeTimeButton.KeepHighlighted)
                {
                    changeTimeButton.Highlight();
                }
            }

            // A disabled button that breaks the constraint shows the constraint tooltip; otherwise
            // the game stopping time is the reason shown.
            disabledBySpeedConstraintTooltip.enabled = !interactable && !isWithinConstraint;
            disabledByGameTooltip.enabled = !interactable && isWithinConstraint;
        }
    }
}
