/*
 * Drives the loading screen: on wake it sets the canvas scale, fades the loader group in and
 * starts a looping background pulse. While enabled, it listens to Unity's log stream, and any
 * logged exception swaps the loading bar for the error label. HideLoader is a coroutine that fades
 * the group out, so callers can yield on it. The pulse is rebuilt whenever TweensKilled fires and
 * is killed when the object is destroyed.
 */
using System.Collections;
using DG.Tweening;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class LoaderController : MonoBehaviour
    {
        [SerializeField] private GameObject loadingBar;
        [SerializeField] private GameObject errorLabel;
        [SerializeField] private TextMeshProUGUI errorText;
        [SerializeField] private CanvasGroup loaderGroup;
        [SerializeField] private CanvasScaler uiCanvasScaler;
        [SerializeField] private Image backgroundImage;
        
        private Sequence backgroundFadeAnimation;
        private const float FadeDuration = 0.5f;

        private void Awake()
        {
            uiCanvasScaler.scaleFactor = Utils.UiScalingUtils.GetUiScale();
            loaderGroup.alpha = 0.0f;
            loaderGroup.DOFade(1.0f, FadeDuration).SetEase(Ease.InOutSine).Play();
            SetupAnimation();
        }
        
        private void SetupAnimation()
        {
            // The first step sets the alpha to 0.5 at once. The image then rises to 1.0 over 1.5 s
            // and falls back over 1.5 s, and SetLoops(-1) repeats this without end. OnKill clears
            // the field, so OnDestroy's null-conditional Kill skips a sequence that is already
            // gone.
            backgroundFadeAnimation =
                DOTween.Sequence().Join(backgroundImage.DOFade(0.5f, 0f))
                    .Append(backgroundImage.DOFade(1.0f, 1.5f))
                    .Append(backgroundImage.DOFade(0.5f, 1.5f))
                    .SetLoops(-1)
                    .OnKill(() => { backgroundFadeAnimation = null; }).Play();
        }

        private void OnEnable()
        {
            Application.logMessageReceived += HandleUnityLog;
            // Rebuilds the pulse after that event, so the background keeps animating once tweens
            // are killed elsewhere.
            Ctx.Deps.EventManager.TweensKilled += SetupAnimation;
            
            // Each enable resets the view to the loading bar and hides the error from an earlier
            // exception.
            loadingBar.gameObject.SetActive(true);
            errorLabel.gameObject.SetActive(false);
        }
        
        private void OnDisable()
        {
            Application.logMessageReceived -= HandleUnityLog;
            Ctx.Deps.EventManager.TweensKilled -= SetupAnimation;
        }

        private void OnDestroy()
        {
            backgroundFadeAnimation?.Kill();
        }

        public IEnumerator HideLoader()
        {
            Tween tween = loaderGroup.DOFade(0.0f, FadeDuration).SetEase(Ease.InOutSine)
                .OnKill(() => { tween = null; }).Play();

            // OnKill nulls the local, so the loop also ends if the fade is killed early; otherwise
            // it yields one frame at a time for about FadeDuration.
            while (tween?.IsPlaying() == true)
            {
                yield return null;
            }
        }

        private void HandleUnityLog(string logString, string stackTrace, LogType type)
        {
            if (type != LogType.Exception) return;
            
            ShowError();
            
            // Only messages containing this exception name replace the text; other exceptions keep
            // whatever the label already shows.
            if (logString.Contains("JailbreakAttemptException"))
            {
                errorText.text = LevelController.JailbreakAttemptException.JailBreakMessage;
            }
        }

        public void ShowError()
        {
            Ctx.Deps.OverlayController.HideFirstLoadImage();
            
            loadingBar.gameObject.SetActive(false);
            errorLabel.gameObject.SetActive(true);
        }

        public void BackButtonClicked()
        {
            SceneController.Get().ReturnToMenuFromLoaderError();
        }
    }
}
