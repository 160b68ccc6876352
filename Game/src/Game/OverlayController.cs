/*
 * Controls three full-screen overlays that block focus on the rest of the UI. The fade overlay is
 * switched on and off at once. The blackout overlay fades in and out and records whether it is
 * shown. The blur overlay plays two reusable DOTween sequences that animate the image alpha
 * together with a post-processing volume weight. The blur and fade overlays stay up while the main
 * menu, or modals that need them, are open. The blur sequences are built in Awake and rebuilt when
 * tweens are killed globally.
 */
using DG.Tweening;
using Game.Context;
using Game.Controller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Game
{
/// <summary>
/// Sets the overlays, to block focus on other elements
/// </summary>
    public class OverlayController : AbstractController, IOverlayController
    {
        public enum OverlayType
        {
            None, Fade,Blur
        }

        [Header ("Fade Overlay")]
        [SerializeField] private Image FadeOverlay;
        [SerializeField] private GraphicRaycaster FadeOverlayRaycaster;

        [Header ("Blackout Overlay")]
        [SerializeField] private Image BlackoutOverlay;

        [Header ("Blur Overlay")]
        [SerializeField] private Image BlurOverlay;
        [SerializeField] private Volume BlurVolume;
        [SerializeField] private GraphicRaycaster BlurOverlayRaycaster;
        
        [Space]
        [SerializeField] private GameObject firstLoadImage;
        [SerializeField] private CanvasGroup firstLoadGroup; 
        [SerializeField] private Canvas firstLoadImageCanvas;
        /// <summary>
        /// Hiding the blur takes 0.5 s and ends at alpha 0 with the volume weight back at 0.85.
        /// Showing it goes from 0.85 to 1 and from alpha 0 to 0.7.
        /// </summary>
        private readonly float scoreOverlayHideFadeTime = .5f;
        private readonly float scoreOverlayBackgroundAlpha = .7f;
        private readonly float scoreOverlayBackgroundBlurMin = .85f;
        private Sequence showBlurOverlaySequence;
        private Sequence hideBlurOverlaySequence;
        private bool blackoutOverlayShown = false;

        /// <summary>
        /// The sequences must exist before any show or hide call, so they are built first. The fade
        /// overlay is hidden at startup.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            CreateSequences();
            
            Deps.EventManager.StartListening(Deps.EventManager.LevelFailed, OnLevelFailed);
            Deps.EventManager.BoardCleared += OnBoardCleared;
            Deps.EventManager.TweensKilled += OnTweensKilled;

            HideOverlay();
        }

        /// <summary>
        /// The blur is kept while the main menu is shown.
        /// </summary>
        private void OnBoardCleared()
        {
            if (Deps.MenuController.MainMenuShown)
            {
                return;
            }
            HideBlurOverlay();
        }
    
        /// <summary>
        /// A global kill also removes these auto-kill-disabled sequences, so both are built again.
        /// </summary>
        private void OnTweensKilled()
        {
            CreateSequences();
        }

        private void OnLevelFailed(params object[] args)
        {
            HideBlurOverlay();
        }

        /// <summary>
        /// Fades the first-load group out over 0.5 s and then deactivates the image.
        /// </summary>
        public void HideFirstLoadImage()
        {
            firstLoadGroup.DOFade(0f, .5f).OnComplete(() =>
            {
                firstLoadImage.SetActive(false);
            }).Play();
        }
        
        public void ShowBlurOverlay()
        {
            // A pending hide is completed first, so its callback has already disabled the image
            // before the enabled check runs.
            if (hideBlurOverlaySequence.IsActive())
            {
                hideBlurOverlaySequence.Complete();
            }
            if (BlurOverlay.enabled == true)
            {
                return;
            }
            showBlurOverlaySequence.Restart();
            // Before the game has loaded, the show jumps straight to its end state instead of
            // animating.
            if (Deps.GameController.Loaded == false)
            {
                showBlurOverlaySequence.Complete();
            }
            Deps.MusicController.SetReverb(1);
        }
        
        public void HideBlurOverlay()
        {
            // A running show is finished first, so that the hide starts from the fully shown
            // state.
            if (showBlurOverlaySequence.IsActive())
            {
                showBlurOverlaySequence.Complete();
            }
            if (BlurOverlay.enabled == false)
            {
                return;
            }
            
            // Don't hide blur overlay if the main menu is shown
            if (Deps.MenuController.MainMenuShown)
            {
                return;
            }
            
            // With no modal dialog available the hide is skipped, as it also is while any modal
            // that needs the blur is open.
            if (Deps.UI.ModalDialog == null)
            {
                return;
            }

            if (Deps.UI.ModalDialog.ModalsWithBlurOverlayOpenCount() > 0)
            {
                return;
            }
            hideBlurOverlaySequence.Restart();
            Deps.MusicController?.SetReverb(0);
        }

        /// <summary>
        /// Shows take fadeTime * 2, which is 2 s with the default. Both sequences are restarted
        /// rather than rebuilt, which only works because SetAutoKill(false) keeps them alive after
        /// they play.
        /// </summary>
        private void CreateSequences(float fadeTime = 1f)
        {
            showBlurOverlaySequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // Resets the image to alpha 0 and the volume to 0.85 before each run, so every
                    // show starts from the same values.
                    BlurOverlay.DOComplete();
                    BlurOverlay.DOFade(0, 0).Play();
                    BlurOverlay.enabled = true;
                    BlurVolume.weight = scoreOverlayBackgroundBlurMin;
                    BlurVolume.enabled = true;
                    BlurOverlayRaycaster.enabled = false;
                    BlurOverlayRaycaster.enabled = true;
                })
                .Append(DOTween.To(() => BlurVolume.weight, (value) => BlurVolume.weight = value, 1, fadeTime * 2).SetEase(Ease.InOutCubic))
                .Join(BlurOverlay.DOFade(scoreOverlayBackgroundAlpha, fadeTime * 2).SetEase(Ease.InOutCubic))
                .SetAutoKill(false)
                .OnKill(() =>
                {
                    // Clearing the field on kill keeps a dead sequence from being restarted until
                    // CreateSequences runs again.
                    showBlurOverlaySequence = null;
                });

            hideBlurOverlaySequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    BlurOverlayRaycaster.enabled = false;
                })
                .Join(BlurOverlay.DOFade(0f, scoreOverlayHideFadeTime))
                .Join(DOTween.To(() => BlurVolume.weight, (value) => BlurVolume.weight = value, scoreOverlayBackgroundBlurMin, scoreOverlayHideFadeTime).SetEase(Ease.InOutCubic))
                .AppendCallback(() =>
                {
                    // The image and volume are disabled only once the fade finishes, and
                    // ShowBlurOverlay checks that enabled state.
                    BlurOverlay.enabled = false;
                    BlurVolume.enabled = false;
                })
                .SetAutoKill(false)
                .OnKill(() =>
                {
                    hideBlurOverlaySequence = null;
                });
        }

        public void ShowOverlay(bool showOverMainMenu = false)
        {
            FadeOverlay.enabled = true;
            FadeOverlayRaycaster.enabled = false;
            FadeOverlayRaycaster.enabled = true;
        }

        /// <summary>
        /// The fade overlay stays on while any modal that uses it is open.
        /// </summary>
        public void HideOverlay()
        {
            if (Deps.UI.ModalDialog == null)
            {
                return;
            }
            if (Deps.UI.ModalDialog.ModalsWithFadeOverlayOpenCount() > 0)
            {
                return;
            }
            FadeOverlay.enabled = false;
        }

        public bool IsBlackoutOverlayShown()
        {
            return blackoutOverlayShown;
        }

        public void ShowBlackoutOverlay(float fadeTime = .5f)
        {
            // Completing any running blackout tween first, callbacks included, lets a pending hide
            // turn the image off before it is turned back on here.
            BlackoutOverlay.DOComplete(true);
            BlackoutOverlay.enabled = true;
            BlackoutOverlay.DOFade(1f, fadeTime).Play();
            // The flag changes at once, not when the fade ends, so IsBlackoutOverlayShown reports
            // the target state.
            blackoutOverlayShown = true;
        }

        public void HideBlackoutOverlay(float fadeTime = .5f)
        {
            BlackoutOverlay.DOComplete(true);
            BlackoutOverlay.DOFade(0f, fadeTime)
                .OnComplete(() => { BlackoutOverlay.enabled = false; }).Play();
            blackoutOverlayShown = false;
        }

        public void Clear()
        {
            HideBlackoutOverlay();
        }

        /// <summary>
        /// Unsubscribes from every event that Awake subscribed to and kills both sequences, since
        /// auto-kill is off for them.
        /// </summary>
        private void OnDestroy()
        {
            Deps.EventManager.StopListening(Deps.EventManager.LevelFailed, OnLevelFailed);
            Deps.EventManager.BoardCleared -= OnBoardCleared;
            Deps.EventManager.TweensKilled -= OnTweensKilled;
            showBlurOverlaySequence?.Kill();
            hideBlurOverlaySequence?.Kill();
        }
    }
}
