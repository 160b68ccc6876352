/*
 * Draws a frame around whichever UI object the EventSystem has selected. Selection and navigation
 * events call UpdateHighlighterState, which either hides the frame or reparents it under the
 * selected object and tweens its position, size and opacity into place. The input controller's
 * NavigationHighlighterShown flag decides whether the frame may appear at all. The field
 * highlighterAnimation holds the current move or fade-in sequence, and it is completed before any
 * new move or hide starts. A separate looping pulse sequence fades the corner and glow images, and
 * it is rebuilt whenever the event manager reports that tweens were killed.
 */
using DG.Tweening;
using Game.Context;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class NavigationHighlighter : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private RectTransform highlighterRect;
        [SerializeField] private CanvasGroup highlighterGroup;
        [SerializeField] private Image highlighterCorners;
        [SerializeField] private Image highlighterBorderGlow;
        [SerializeField] private RectTransform stashPosition;

        /// <summary>
        /// Durations are in seconds. Each half of the pulse lasts 1 / PulseSpeed, so 1.0 gives a
        /// two-second cycle. ExtraHighlighterSize is added to both width and height, so a 100x50
        /// target gets a 140x90 frame, with 20 spare on each side.
        /// </summary>
        private const float AnimationSpeed = 0.2f;
        private const float AnimationFadeSpeed = 0.1f;
        private const float PulseSpeed = 1.0f;
        private const float ExtraHighlighterSize = 40;
        /// <summary>
        /// Used as the frame size for targets tagged HighlighterHugMapItem, in place of the
        /// target's own size.
        /// </summary>
        private readonly Vector2 MapItemHugSize = new Vector2(400, 220);

        /// <summary>
        /// Set back to null when the sequence completes or is killed, so a null check tells whether
        /// one is still running.
        /// </summary>
        private Sequence highlighterAnimation;
        private Sequence highlighterPulseAnimation;

        private void Awake()
        {
            if (stashPosition == null)
            {
                Debug.LogWarning("Navigation highlighter has no stash position");
            }

            Ctx.Deps.EventManager.ResumeNavigation += OnNavigationResumed;
            Ctx.Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
            Ctx.Deps.EventManager.CurrentControlSchemeChanged += OnControlSchemeChanged;
            // A global tween kill also kills the pulse, and its OnKill clears the field, so the
            // pulse has to be built again.
            Ctx.Deps.EventManager.TweensKilled += InitAnimation;

            InitAnimation();

            // Matches the current selection at startup, without waiting for the first event.
            UpdateHighlighterState();
        }

        private void InitAnimation()
        {
            // The zero-duration steps snap both images to their starting alpha. The next step
            // fades them up with InSine over 1 / PulseSpeed, and the last one fades them back down
            // with OutSine. SetLoops(-1) repeats this without end.
            highlighterPulseAnimation = DOTween.Sequence()
                .Join(highlighterCorners.DOFade(0.5f, 0f).SetEase(Ease.InSine))
                .Join(highlighterBorderGlow.DOFade(AnimationSpeed, 0f).SetEase(Ease.InSine))
                .Append(highlighterCorners.DOFade(1, 1 / PulseSpeed).SetEase(Ease.InSine))
                .Join(highlighterBorderGlow.DOFade(0.5f, 1 / PulseSpeed).SetEase(Ease.InSine))
                .Append(highlighterCorners.DOFade(0.5f, 1 / PulseSpeed).SetEase(Ease.OutSine))
                .Join(highlighterBorderGlow.DOFade(AnimationSpeed, 1 / PulseSpeed).SetEase(Ease.OutSine))
                .SetLoops(-1)
                .OnKill(() => highlighterPulseAnimation = null)
                .Play();
        }

        private void OnDestroy()
        {
            Debug.LogWarning("Destroying highlighter, this should only happen when closing the game");

            Ctx.Deps.EventManager.ResumeNavigation -= OnNavigationResumed;
            Ctx.Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
            Ctx.Deps.EventManager.CurrentControlSchemeChanged -= OnControlSchemeChanged;
            Ctx.Deps.EventManager.TweensKilled -= InitAnimation;

            // Both sequences target this object's images and rect, so they are stopped here with
            // the object.
            highlighterAnimation?.Kill();
            highlighterPulseAnimation?.Kill();
        }

        private void OnLastSelectedUpdated()
        {
            UpdateHighlighterState();
        }

        private void OnNavigationResumed(GameObject gameObjectToSelect)
        {
            UpdateHighlighterState();
        }

        private void OnControlSchemeChanged(string currentControlScheme, string previousControlScheme)
        {
            // This handler can only hide the frame. It shows again on the next selection or
            // navigation-resume event.
            if (!Ctx.Deps.InputController.NavigationHighlighterShown)
            {
                HideHighlighter();
            }
        }

        private void UpdateHighlighterState()
        {
            // The frame hides when highlighting is switched off for the current input, or when
            // nothing is selected.
            if (!Ctx.Deps.InputController.NavigationHighlighterShown ||
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
            {
                HideHighlighter();
                return;
            }

            // The cast requires the selected object to be a UI element with a RectTransform. Any
            // other transform makes it throw.
            HighlightCurrentlySelected((RectTransform) UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.transform);
        }

        private void HighlightCurrentlySelected(RectTransform selectedRect)
        {
            // Finishing running tweens first means the previous reparenting callback has already
            // run and opacity and size sit at their end values before the new sequence reads them.
            highlighterGroup.DOComplete();
            highlighterAnimation?.Complete();

            // When the selection is part of a slider, the frame goes around the slider's handle
            // instead.
            var slider = selectedRect.GetComponentInParent<Slider>();
            if (slider != null)
            {
                selectedRect = slider.handleRect;
            }

            // If the frame is already under this target, it is only faded back in when it was not
            // fully visible. Position and size stay as they are.
            if (selectedRect == highlighterRect.parent)
            {
                if (highlighterGroup.alpha < 1f)
                    highlighterAnimation = DOTween.Sequence()
                        .Join(highlighterGroup.DOFade(1, AnimationFadeSpeed))
                        .OnComplete(() => highlighterAnimation = null)
                        .Play();

                return;
            }

            var zeroMargin = selectedRect.CompareTag("HighlighterZeroMargin");
            var hugMapItem = selectedRect.CompareTag("HighlighterHugMapItem");
            var stretchInside = selectedRect.CompareTag("HighlighterStretchInside");
            
            var offset = selectedRect.position - highlighterRect.position;
            highlighterRect.InverseTransformVector(offset);

            var newSize = hugMapItem ? MapItemHugSize : selectedRect.sizeDelta;

            // With anchors stretched to the parent, sizeDelta is a margin added to the parent's
            // size. Zero gives exactly the target's size, and 80 extends 40 past each edge. This
            // mode is also forced when a target dimension reads zero, because such a sizeDelta
            // does not give its real size.
            if (stretchInside || selectedRect.sizeDelta.x == 0 || selectedRect.sizeDelta.y == 0)
            {
                highlighterRect.anchorMin = Vector2.zero;
                highlighterRect.anchorMax = Vector2.one;

                if (zeroMargin)
                    newSize = Vector2.zero;
                else
                    newSize = new Vector2(80, 80);
            }
            else
            {
                // With centred anchors, sizeDelta is the absolute size. A 200x60 target becomes
                // 240x100, a map item becomes 400x220, and a zero-margin target keeps 200x60.
                highlighterRect.anchorMin = new Vector2(0.5f, 0.5f);
                highlighterRect.anchorMax = new Vector2(0.5f, 0.5f);
                
                if (!zeroMargin && !hugMapItem)
                    newSize = new Vector2(
                        selectedRect.sizeDelta.x + ExtraHighlighterSize, selectedRect.sizeDelta.y + ExtraHighlighterSize);
            }

            highlighterAnimation = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // Reparenting runs as the sequence starts. First sibling draws the frame
                    // behind the target's other children. The local scale is reset because
                    // SetParent keeps the world scale by default.
                    highlighterRect.SetParent(selectedRect);
                    highlighterRect.SetAsFirstSibling();
                    highlighterRect.localScale = Vector3.one;
                })
                .Join(highlighterRect.DOAnchorPos(Vector2.zero, highlighterGroup.alpha == 1 ? AnimationSpeed : 0f))
                .Join(highlighterRect.DOSizeDelta(newSize, AnimationSpeed))
                .Join(highlighterGroup.DOFade(1, AnimationFadeSpeed))
                .OnComplete(() => highlighterAnimation = null)
                .Play();
        }

        public void HideHighlighter()
        {
            // Completing the move first keeps its fade-in from running against this fade-out.
            highlighterAnimation?.Complete();

            highlighterGroup.DOFade(0, AnimationSpeed).Play();
        }

        public void StashHighlighter()
        {
            // Only the parent changes, and the frame's opacity is left as it is.
            highlighterRect.SetParent(stashPosition);
        }
    }
}
