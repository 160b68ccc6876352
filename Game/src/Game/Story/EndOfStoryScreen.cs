/*
 * Plays the end-of-story modal. Awake builds a reusable show sequence and hide sequence once, and
 * each later use restarts them instead of creating new tweens. Show resets every group to
 * transparent and its text and link to their offset start positions, then replays the intro. Hide
 * finishes any intro still running and fades out, and the base Hide runs only at the end of that
 * fade. The two buttons attach a one-shot completion to the hide fade that saves the game before
 * leaving.
 */
using DG.Tweening;
using Game.Context;
using Game.Hud.Modals;
using TMPro;
using UnityEngine;

namespace Game.Story
{
    public class EndOfStoryScreen : AbstractModal
    {
        private readonly float effectTime = 1.0f;
        private readonly float hideFadeTime = 0.5f;
        private Sequence hideSequence;

        /// <summary>
        /// The link rect starts 200 units right of its resting x of 0 and slides left into place.
        /// </summary>
        private readonly float GameLinksBeginPosition = 200f;

        [Header("Text")] 
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;

        /// <summary>
        /// Title and description start 200 units left of x 0 and slide right into place.
        /// </summary>
        private readonly float textSlideInBeginPosition = -200f;

        [Header("Steam links")] 
        public RectTransform FullGameLinkRect;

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
            // Both sequences are built with SetAutoKill(false), so they survive after completion
            // and Show, Hide and the buttons can Restart them.
            CreateHideSequence();
            InitScreen();
        }

        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        private void CreateShowSequence()
        {
            // The first group fades the left side in over half the effect time while the texts
            // slide to x 0. Append puts the second group after the longest of those tweens. There
            // the right side and bottom fade in and the link slides in, followed by a small punch
            // rotation.
            showSequence = DOTween.Sequence()
                .Join(LeftGroup.DOFade(1, effectTime / 2))
                .Join(TitleText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart))
                .Join(DescriptionText.rectTransform.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart).SetDelay(0.1f))
                .Append(RightGroup.DOFade(1, effectTime / 2))
                .Join(FullGameLinkRect.DOAnchorPosX(0, effectTime).SetEase(Ease.OutQuart))
                .Join(FullGameLinkRect.DOPunchRotation(new UnityEngine.Vector3(1,1,1),1f,10,1).SetDelay(effectTime))
                .Join(BottomGroup.DOFade(1, effectTime))
                .SetAutoKill(false)
                .OnKill(() => { showSequence = null; });
        }

        private void CreateHideSequence()
        {
            // Bottom fades first, then left and right fade together. The callback appended last
            // hides the modal only after every group is transparent.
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
            // Only x is reset; each element keeps the y it has in the layout.
            TitleText.rectTransform.anchoredPosition = new UnityEngine.Vector2(textSlideInBeginPosition, TitleText.rectTransform.anchoredPosition.y);
            DescriptionText.rectTransform.anchoredPosition = new UnityEngine.Vector2(textSlideInBeginPosition, DescriptionText.rectTransform.anchoredPosition.y);
            FullGameLinkRect.anchoredPosition = new UnityEngine.Vector2(GameLinksBeginPosition, FullGameLinkRect.anchoredPosition.y);
        }

        public override void Show()
        {
            // Game time stays stopped for as long as this screen is open; Hide clears the flag.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            
            InitScreen();
            base.Show();
            // Restart replays the intro from its first frame, so every Show looks the same even if
            // an earlier intro was cut short.
            showSequence.Restart();
        }

        public override void Hide()
        {
            // Time resumes as soon as hiding begins, not when the fade ends.
            Ctx.Deps.GameControllers.TimeController.Stopped = false;

            if (showSequence.IsPlaying())
            {
                // Jumping the intro to its end sets every group to full alpha, so the fade-out
                // always starts from a fully visible screen.
                showSequence.Complete();
            }

            hideSequence.Restart();
        }

        public void MainMenuClicked()
        {
            // The callback is added after the base.Hide callback, so the modal is already hidden
            // when the save starts, and the main menu opens only once the save reports back.
            hideSequence.OnComplete(() =>
            {
                // Removing the callback makes it run once; a later plain Hide then fades out
                // without saving again.
                hideSequence.OnComplete(null);
                Ctx.Deps.GameController.SaveGameAndWait(s => 
                    Ctx.Deps.MenuController.ShowMainMenu());
            }).Restart();
        }

        public void RestartClicked()
        {
            // The level restarts only after the save callback fires, so the restart never races
            // the save.
            hideSequence.OnComplete(() =>
            {
                // Same one-shot removal as for the main menu, so only this click leads to a
                // restart.
                hideSequence.OnComplete(null);
                Ctx.Deps.GameController.SaveGameAndWait(s =>
                    Ctx.Deps.GameController.RestartLevel());
            }).Restart();
        }
    }
}
