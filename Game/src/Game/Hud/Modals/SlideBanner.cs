/*
 * Banner that slides in from the side, stays for five seconds, slides back out and then hides
 * itself. Each Show replays the same sequence.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Hud.Modals
{
    public class SlideBanner : AbstractModal
    {
        public RectTransform BannerRect;
        private float endPosition = 50f;
        private float startPosition = 700f;
        private float showTime = 5f;
        private Sequence ShowSequence;

        
        protected override void Awake()
        {
            base.Awake();
            // The banner starts at the out position, x = 700.
            BannerRect.anchoredPosition = new Vector2(startPosition, BannerRect.anchoredPosition.y);
            
            // Slides in to x = 50 over 0.5 s, waits showTime (5 s), slides back to 700 over 0.5 s
            // and then calls Hide, 6 s in total. Auto-kill is off so Restart in Show can replay
            // it.
            ShowSequence = DOTween.Sequence()
                .Join(BannerRect.DOAnchorPosX(endPosition, 0.5f, false).SetEase(Ease.InOutSine))
                .Append(BannerRect.DOAnchorPosX(startPosition, 0.5f, false).SetEase(Ease.InOutSine).SetDelay(showTime))
                .AppendCallback(Hide)
                .SetAutoKill(false)
                .OnKill(() => ShowSequence = null);
        }

        private void OnDestroy()
        {
            ShowSequence?.Kill();
        }

        public override void Show()
        {
            base.Show();
            ShowSequence.Restart();
        }
    }
}
