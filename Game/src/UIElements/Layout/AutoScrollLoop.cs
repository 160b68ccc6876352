/*
 * Scrolls a ScrollRect back and forth without end using a looping DOTween sequence. It pauses
 * while the pointer is over it, while the ScrollRect is disabled, or, if the option is set, while
 * the navigation highlighter is hidden. Awake builds the sequence, and Update decides whether it
 * plays by comparing the content size with the viewport along the chosen axis. Most handlers only
 * clear the initialized flag, which makes the next Update re-evaluate play or pause; otherwise
 * Update does nothing until scrollRect.enabled changes. ResetAnimation rebuilds the sequence and
 * snaps the view back to its start one frame later.
 */
using DG.Tweening;
using System.Collections;
using UIElements.Layout;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace UIElements.Layout
{
    [RequireComponent(typeof(ScrollRect))]
    public class AutoScrollLoop : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private ScrollRect scrollRect;
        [Header("Configuration")]
        [SerializeField] private SliderDirection autoScrollDirection;
        /// <summary>
        /// Used as the duration in seconds of each sweep, so a larger value scrolls more slowly.
        /// </summary>
        [SerializeField] private float scrollingSpeed = 1f;
        /// <summary>
        /// Pause in seconds at each end of a sweep, also used as the delay before the first sweep.
        /// </summary>
        [SerializeField] private float waitTimeBetweenScrolls = 5f;
        [SerializeField] [Tooltip("When enabled the scroll will only activate if navigation is active (e.g. gamepad)")]
        private bool onlyScrollWithNavigationActive;

        /// <summary>
        /// Value of scrollRect.enabled at the last evaluation; when it changes, Update evaluates
        /// again.
        /// </summary>
        private bool lastScrollRectState;
        private Sequence scrollingAnimation;

        /// <summary>
        /// False means Update must re-evaluate play or pause on its next frame.
        /// </summary>
        private bool initialized;

        private void OnEnable()
        {
            Game.Context.Ctx.Deps.EventManager.CurrentControlSchemeChanged += OnControlSchemeChanged;

            // Only a sequence that exists and is paused gets re-evaluated, so Update can resume
            // it; a playing one is left as it is.
            if (scrollingAnimation == null || scrollingAnimation.IsPlaying())
                return;

            initialized = false;
        }

        private void OnDisable()
        {
            Game.Context.Ctx.Deps.EventManager.CurrentControlSchemeChanged -= OnControlSchemeChanged;

            if(scrollingAnimation == null || !scrollingAnimation.IsPlaying())
                return;

            scrollingAnimation.Pause();
        }

        /// <summary>
        /// With the navigation-only option set, leaving the "Gamepad" scheme while scrolling
        /// rewinds to the start, and switching to it while paused lets Update decide whether to
        /// resume.
        /// </summary>
        private void OnControlSchemeChanged(string currentControlScheme, string previousControlScheme)
        {
            if(!onlyScrollWithNavigationActive) return;

            if(scrollingAnimation == null) return;

            if (scrollingAnimation.IsPlaying() && currentControlScheme != "Gamepad")
            {
                ResetAnimation();
                return;
            }

            if (!scrollingAnimation.IsPlaying() && currentControlScheme == "Gamepad")
                initialized = false;
        }

        private void SetupAnimation()
        {
            // Kills any previous sequence, so a rebuild never leaves two tweens driving the same
            // ScrollRect.
            scrollingAnimation?.Kill();
            initialized = false;
            if (autoScrollDirection == SliderDirection.Horizontal)
            {
                // Horizontal cycle: after the initial delay it sweeps to the right end (1), waits,
                // sweeps back to the left (0), waits, and repeats forever (-1 loops); SetLink ties
                // the tween's lifetime to this GameObject.
                scrollingAnimation = DOTween.Sequence()
                    .Append(scrollRect.DOHorizontalNormalizedPos(1, scrollingSpeed).SetEase(Ease.InOutSine))
                    .AppendInterval(waitTimeBetweenScrolls)
                    .Append(scrollRect.DOHorizontalNormalizedPos(0, scrollingSpeed).SetEase(Ease.InOutSine))
                    .AppendInterval(waitTimeBetweenScrolls)
                    .SetDelay(waitTimeBetweenScrolls)
                    .SetLink(this.gameObject)
                    .SetLoops(-1);

                return;
            }

            // In verticalNormalizedPosition, 0 is the bottom and 1 the top, so the vertical cycle
            // starts at the top, sweeps down first and then back up.
            scrollingAnimation = DOTween.Sequence()
                    .Append(scrollRect.DOVerticalNormalizedPos(0f, scrollingSpeed).SetEase(Ease.InOutSine))
                    .AppendInterval(waitTimeBetweenScrolls)
                    .Append(scrollRect.DOVerticalNormalizedPos(1, scrollingSpeed).SetEase(Ease.InOutSine))
                    .AppendInterval(waitTimeBetweenScrolls)
                    .SetDelay(waitTimeBetweenScrolls)
                    .SetLink(this.gameObject)
                    .SetLoops(-1);
        }

        private void Awake()
        {
            // Rebuilds the sequence whenever the game reports that tweens were killed, since a
            // killed sequence can't be played again.
            Game.Context.Ctx.Deps.EventManager.TweensKilled += SetupAnimation;
            SetupAnimation();
        }

        private void OnDestroy()
        {
            Game.Context.Ctx.Deps.EventManager.TweensKilled -= SetupAnimation;
        }

        private void Update()
        {
            if (scrollingAnimation == null) return;

            // Skips all work unless a handler cleared initialized or the ScrollRect was toggled,
            // so a pause from OnPointerEnter holds until OnPointerExit clears the flag.
            if (initialized && scrollRect.enabled == lastScrollRectState) return;

            initialized = true;
            lastScrollRectState = scrollRect.enabled;

            // When blocked, the view is paused and snapped to its start: the left end for
            // horizontal, the top for vertical.
            if (!scrollRect.enabled || (onlyScrollWithNavigationActive && !Game.Context.Ctx.Deps.InputController.NavigationHighlighterShown))
            {
                scrollingAnimation.Pause();

                if (autoScrollDirection == SliderDirection.Horizontal)
                {
                    scrollRect.horizontalNormalizedPosition = 0f;
                    return;
                }

                scrollRect.verticalNormalizedPosition = 1f;
                return;
            }

            if (autoScrollDirection == SliderDirection.Horizontal)
            {
                // Plays only when the content's sizeDelta is larger than the viewport's along the
                // axis; for example, content 800 wide in a 600-wide view plays, and content 500
                // wide pauses.
                if (scrollRect.content.sizeDelta.x > ((RectTransform)scrollRect.transform).sizeDelta.x)
                    scrollingAnimation.Play();
                else
                    scrollingAnimation.Pause();

                return;
            }

            if (scrollRect.content.sizeDelta.y > ((RectTransform)scrollRect.transform).sizeDelta.y)
                scrollingAnimation.Play();
            else
                scrollingAnimation.Pause();
        }

        public void ResetAnimation()
        {
            // Kill(true) completes the sequence before killing it, and SetupAnimation then builds
            // a fresh one.
            scrollingAnimation?.Kill(true);
            SetupAnimation();
            
            // Coroutines can't start on an inactive object, so the delayed snap runs only while
            // the object is active.
            if(gameObject.activeInHierarchy)
                StartCoroutine(ResetDelayed());
        }
        
        private IEnumerator ResetDelayed()
        {
            // The snap to the start and the re-evaluation happen one frame after the rebuild.
            yield return null;
            
            if (autoScrollDirection == SliderDirection.Horizontal)
            {
                scrollRect.horizontalNormalizedPosition = 0f;
            }
            else
            {
                scrollRect.verticalNormalizedPosition = 1f;
            }

            initialized = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (scrollingAnimation == null) return;

            if (scrollingAnimation.IsPlaying())
                scrollingAnimation.Pause();
        }

        /// <summary>
        /// Clearing the flag lets Update decide again whether to resume scrolling after the hover
        /// pause.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (scrollingAnimation == null) return;

            initialized = false;
        }

    }
}
