/*
 * Shows narration subtitles on a canvas and slides them vertically out of the way of other HUD
 * content. Each frame the canvas is visible only while narration is playing and subtitles are
 * enabled in settings or a blackout overlay is shown, and the text is copied from the narration
 * controller. Illustration events move the panel to y 10 and back, and the overview panel toggling
 * moves it to y 500 or back. Event subscriptions are made in Awake and removed in OnDestroy, which
 * also kills any running tween.
 */
using DG.Tweening;
using Game.Context;
using UnityEngine;

namespace Game.Hud.Notification
{
    public class Subtitles : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI Text;
        public Canvas Canvas;


        private RectTransform rectTransform;
        private Vector2 defaultAnchoredPosition;

        private bool subtitlesEnabled;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            Text.text = "";
            // The starting anchored position is the resting spot that every tween returns to.
            defaultAnchoredPosition = rectTransform.anchoredPosition;
            Canvas.enabled = false;
            Ctx.Deps.EventManager.IllustrationStarted += IllustrationStarted;
            Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;
            Ctx.Deps.EventManager.SettingsChanged += UpdateSettings;
            // Reads the current setting once, since SettingsChanged only fires on later changes.
            UpdateSettings();
        }

        private void OnDestroy()
        {
            Ctx.Deps.EventManager.IllustrationStarted -= IllustrationStarted;
            Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
            Ctx.Deps.EventManager.SettingsChanged -= UpdateSettings;
            moveTween?.Kill();
        }

        private void Update()
        {
            var playingNow = Ctx.Deps.NarrationController.SubtitlesForPlayingNow != null;

            // Show subtitles canvas if subtitles enabled or in blackout overlay
            Canvas.enabled = (subtitlesEnabled || Ctx.Deps.OverlayController.IsBlackoutOverlayShown()) && playingNow;

            // Movement and text updates are skipped while nothing plays.
            if (!playingNow) return;

            MoveAccordingToOverviewPanel();
            
            Text.text = Ctx.Deps.NarrationController.SubtitlesForPlayingNow;
        }

        private void UpdateSettings()
        {
            subtitlesEnabled = PlayerSettings.GetSubtitlesEnabled();
        }

        private void IllustrationStarted(string id = "")
        {
            // OnKill clears the field so OnDestroy only kills a tween that is still running.
            moveTween = rectTransform.DOAnchorPos(new Vector2(defaultAnchoredPosition.x, 10), .5f).OnKill(() => moveTween = null).Play();
        }
        
        private void IllustrationEnded(string id = "")
        {
            moveTween = rectTransform.DOAnchorPos(defaultAnchoredPosition, .5f).OnKill(() => moveTween = null).Play();
            
        }

        /// <summary>
        /// Starts false, so if the overview panel is already active on the first frame with
        /// narration, the panel tweens to its default position; if it is inactive, nothing moves
        /// until it changes.
        /// </summary>
        private bool previousOverviewActiveState;
        private Tweener moveTween;

        private void MoveAccordingToOverviewPanel()
        {
            // Acts only when the overview panel's active state changes, so a tween starts once per
            // change rather than every frame.
            if (previousOverviewActiveState == Ctx.Deps.ActiveDetailPanel.OverviewPanel.gameObject.activeInHierarchy) return;
            
            previousOverviewActiveState = Ctx.Deps.ActiveDetailPanel.OverviewPanel.gameObject.activeInHierarchy;
            
            // Active overview means the default position, inactive means y 500; both take half a
            // second.
            moveTween = previousOverviewActiveState
                ? rectTransform.DOAnchorPos(defaultAnchoredPosition, .5f)
                    .OnKill(() => moveTween = null).Play()
                : rectTransform.DOAnchorPos(new Vector2(defaultAnchoredPosition.x, 500f), .5f)
                    .OnKill(() => moveTween = null).Play();
        }
    }
}
