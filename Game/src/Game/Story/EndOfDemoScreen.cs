/*
 * Animates the end-of-demo modal. Awake builds the show and hide tween sequences once, with
 * auto-kill off, so each Show and Hide restarts the same sequence. InitScreen puts every element
 * back in its hidden start state before each show. Hiding first finishes any running show, then
 * fades everything out, and only after that closes the modal through the base Hide. The two button
 * handlers attach one-time follow-up actions to that hide.
 */
using DG.Tweening;
using Game.Context;
using Game.Hud.Modals;
using TMPro;
using UnityEngine;

namespace Game.Story
{
    public class EndOfDemoScreen : AbstractModal
    {
        private readonly float effectTime = 1.0f;
        private readonly float hideFadeTime = 0.5f;
        private Sequence hideSequence;

        /// <summary>
        /// The links start 200 units right of their resting x of 0 and slide left into place, while
        /// the texts start at textSlideInBeginPosition, 200 units to the left.
        /// </summary>
        private readonly float GameLinksBeginPosition = 200f;

        [Header("Text")] 
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;

        private readonly float textSlideInBeginPosition = -200f;

        [Header("Steam links")] 
        public RectTransform FullGameLinkRect;
        public RectTransform StoryGameLinkRect;

        private Sequence
        showSequence;

        [Header("Layout")] 
        public CanvasGroup LeftGroup;
        public CanvasGroup RightGroup;
        public CanvasGroup BottomGroup;

        protected override void Awake()
        {
            base.Awake();
            CreateShowSequence();
            CreateHideSequence();
            InitScreen();
        }

        /// <summary>
        /// Killing the sequence also runs its OnKill callback, which clears the field.
        /// </summary>
        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        private void CreateShowSequence()
        {
            // With effectTime 1, the left group fades in over 0.5 s while the title and
            // description slide to x 0 over 1 s, the description 0.1 s later. The first block
            // therefore ends at 1.1 s. Append starts the right block there: the links slide in,
            // the bottom group fades in over 1 s, and the full-game link's punch starts 1 s into
            // that block.
            showSequence = DOTween.Sequence()
                .Join(LeftGroup.DOFade(1, effectTime / 2))
                .Join(TitleText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart))
                .Join(DescriptionText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart).SetDelay(0.1f))
                .Append(RightGroup.DOFade(1, effectTime / 2))
                .Join(FullGameLinkRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart))
                .Join(StoryGameLinkRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart).SetDelay(0.1f))
                .Join(FullGameLinkRect.DOPunchRotation(new UnityEngine.Vector3(1,1,1),1f,10,1).SetDelay(effectTime))
                .Join(StoryGameLinkRect.DOPunchRotation(new UnityEngine.Vector3(1,1,1),1f,10,1).SetDelay(0.5f))
                .Join(BottomGroup.DOFade(1, effectTime))
                .SetAutoKill(false)
                .OnKill(() => { showSequence = null; });
        }

        private void CreateHideSequence()
        {
            // The bottom group fades out in 0.5 s, then the left and right groups fade together in
            // another 0.5 s, and at 1 s the modal closes. The lambda calls AbstractModal.Hide
            // directly, so it does not re-enter this class's Hide override.
            hideSequence = DOTween.Sequence()
                .Append(BottomGroup.DOFade(0, hideFadeTime))
                .Append(LeftGroup.DOFade(0, hideFadeTime))
                .Join(RightGroup.DOFade(0, hideFadeTime))
                .AppendCallback(() => base.Hide())
                .SetAutoKill(false)
                .OnKill(() => { hideSequence = null; });
        }

        private void InitScreen()
        {
            LeftGroup.alpha = 0f;
            RightGroup.alpha = 0f;
            BottomGroup.alpha = 0f;
            TitleText.rectTransform.anchoredPosition = new UnityEngine.Vector2(textSlideInBeginPosition, TitleText.rectTransform.anchoredPosition.y);
            DescriptionText.rectTransform.anchoredPosition = new UnityEngine.Vector2(textSlideInBeginPosition, DescriptionText.rectTransform.anchoredPosition.y);
            FullGameLinkRect.anchoredPosition = new UnityEngine.Vector2(GameLinksBeginPosition, FullGameLinkRect.anchoredPosition.y);
            StoryGameLinkRect.anchoredPosition = new UnityEngine.Vector2(GameLinksBeginPosition, StoryGameLinkRect.anchoredPosition.y);
        }

        public override void Show()
        {
            // Resetting first makes a repeated show start from the hidden layout rather than from
            // wherever the last run left the elements.
            InitScreen();
            base.Show();
            showSequence.Restart();
        }

        public override void Hide()
        {
            // Completing jumps a running show to its end state, so the fade-out starts from fully
            // visible groups.
            if (showSequence.IsPlaying())
            {
                showSequence.Complete();
            }

            hideSequence.Restart();
        }

        public void MainMenuClicked()
        {
            // The completion callback clears itself when it runs, so it fires only for this hide.
            hideSequence.OnComplete(() => { hideSequence.OnComplete(null); Ctx.Deps.MenuController.ShowMainMenu(); }).Restart();
        }

        public void RestartClicked()
        {
            // Like MainMenuClicked, this sets a one-time completion callback on the reused hide
            // sequence before restarting it.
            hideSequence.OnComplete(() => { hideSequence.OnComplete(null); Ctx.Deps.GameController.RestartLevel(); }).Restart();
        }
    }
}
