/*
 * Confirms a newly applied resolution with a 20-second countdown. When the countdown runs out or
 * the player declines, it reverts to the resolution and full-screen mode passed to Show.
 */
using System.Collections;
using Game.Hud.MainMenu.Pages;
using TMPro;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class ResolutionConfigurationModal : AbstractModal
    {
        public TextMeshProUGUI CountdownText;
        private Resolution previousResolution;
        private FullScreenMode previousFullScreenMode;

        private OptionsPage optionsPage;

        private Coroutine countDownCoroutine;
        
        
        public void Show(OptionsPage optionsPage, Resolution currentResolution, FullScreenMode currentFullScreenMode)
        {
            this.optionsPage = optionsPage;
            previousResolution = currentResolution;
            previousFullScreenMode = currentFullScreenMode;
            Show();

            // Any countdown left over from an earlier Show is stopped, so only one runs at a time.
            if (countDownCoroutine != null)
            {
                StopCoroutine(countDownCoroutine);
            }
            countDownCoroutine =  StartCoroutine(Countdown());
        }

        private IEnumerator Countdown()
        {

            // Shows 20 down to 1, one second each, then declines on its own after about 20
            // seconds.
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
            // Unlike YesClicked, the settings are reloaded and the dialog hidden only one frame
            // after the revert, in RefreshSettingsAfterUpdate.
            OptionsPage.SetResolution(previousResolution, previousFullScreenMode);
            StartCoroutine(RefreshSettingsAfterUpdate());
        }

        private IEnumerator RefreshSettingsAfterUpdate()
        {
            yield return null;
            optionsPage?.LoadVideoSettings();
            Hide();
        }
    }
}
