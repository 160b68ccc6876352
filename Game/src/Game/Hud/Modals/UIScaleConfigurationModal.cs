/*
 * Confirms a new UI scale with a 20-second countdown and restores the scale passed to Show if the
 * countdown runs out or the player declines. It also shows a reminder naming the key bound to
 * resetting the UI scale.
 */
using System.Collections;
using Game.Context;
using Game.Hud.MainMenu.Pages;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Hud.Modals
{
    public class UIScaleConfigurationModal : AbstractModal
    {
        public TextMeshProUGUI CountdownText;

        private float previousScale;

        public TextMeshProUGUI KeybindReminderText;

        public CachedLocalizedString LsKeybindReminder;
        
        private OptionsPage optionsPage;

        private Coroutine countDownCoroutine;

        protected override void Awake()
        {
            base.Awake();
            // The reminder is filled once in Awake with the display string of the ResetUIScale
            // binding at that moment, highlighted through StringUtils.ReplaceHighlight.
            LsKeybindReminder.FillLocalizedString(s => KeybindReminderText.text = StringUtils.ReplaceHighlight(s), InputActionRebindingExtensions.GetBindingDisplayString(Ctx.Deps.InputActions.UiControls.ResetUIScale));
        }

        public void Show(OptionsPage optionsPage, float currentScale)
        {
            this.optionsPage = optionsPage;
            previousScale = currentScale;
            Show();

            // Any countdown from an earlier Show is stopped first, so a reopened dialog restarts
            // at 20.
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }

            countDownCoroutine = StartCoroutine(Countdown());
        }

        private IEnumerator Countdown()
        {
            // Shows 20 down to 1 in one-second steps, then reverts through NoClicked.
            for (int i = 20; i > 0; i--)
            {
                CountdownText.text = i.ToString();
                yield return new WaitForSeconds(1f);
            }

            NoClicked();
        }

        public void YesClicked()
        {
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            optionsPage?.LoadVideoSettings();
            Hide();
        }

        public void NoClicked()
        {
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            // The old scale is restored, the page reloaded and the dialog hidden all in the same
            // frame, with no one-frame wait.
            OptionsPage.ApplyUIScale(previousScale);
            optionsPage?.LoadVideoSettings();
            Hide();
        }
    }
}
