/*
 * Slides a banner up from y -100 to endPosition while fading it in, and reverses both when hidden.
 * Awake puts the banner in that hidden start state. Show builds and plays a fresh, optionally
 * delayed sequence on each call. Hide completes a running show and then restarts the reusable hide
 * sequence, whose last step closes the modal via the base Hide.
 */
using DG.Tweening;
using Game.Hud.Modals;
using UnityEngine;

namespace Game.Story
{
    public class EndOfStoryRushHourBanner : AbstractModal
    {
        private readonly float effectTime = 1.0f;
        private readonly float endPosition;
        private readonly float startPosition = -100;
        private Sequence hideSequence;

        public RectTransform BannerRect;
        public CanvasGroup BannerGroup;

        private Sequence showSequence;

        protected override void Awake()
        {
            base.Awake();

            CreateShowSequence();
            CreateHideSequence();

            BannerRect.anchoredPosition = new Vector2(BannerRect.anchoredPosition.x, startPosition);
            BannerGroup.alpha = 0f;
        }

        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        private void CreateShowSequence()
        {
            showSequence = DOTween.Sequence()
                .Join(BannerGroup.DOFade(1, effectTime))
                .Join(BannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.OutQuart))
                .SetAutoKill(false)
                .OnKill(() => { showSequence = null; });
        }

        private void CreateHideSequence()
        {
            hideSequence = DOTween.Sequence()
                .Join(BannerGroup.DOFade(0, effectTime))
                .Join(BannerRect.DOAnchorPosY(startPosition, effectTime))
                .AppendCallback(() => base.Hide())
                .SetAutoKill(false)
                .OnKill(() => { hideSequence = null; });
        }

        public void Show(float showDelay = 0f)
        {
            base.Show();
            // A new sequence is built so each call can carry its own delay; for example, Show(2f)
            // waits 2 s and then fades and slides over 1 s. It replaces the sequence from Awake in
            // the field that Hide checks.
            showSequence = DOTween.Sequence().SetDelay(showDelay)
                .Join(BannerGroup.DOFade(1, effectTime))
                .Join(BannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.OutQuart))
                .SetAutoKill(false)
                .OnKill(() => { showSequence = null; })
                .Play();
        }

        public override void Hide()
        {
            // Completing a running show first lets the hide start from the fully shown position
            // and opacity.
            if (showSequence.IsPlaying())
            {
                showSequence.Complete();
            }

            hideSequence.Restart();
        }
    }
}
