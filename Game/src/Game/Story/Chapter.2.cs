using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Hud.Modals;
using TMPro;
using UnityEngine;

namespace Game.Story
{
    public abstract class NarrativeChapter : Chapter
    {
        private Narrations.Narration lastNarration;

        public override bool ShouldActivate => true;

        public override bool IsFinished()
        {
            // A finished last narration counts as finishing the chapter, and the base rule can
            // also finish it on its own.
            return lastNarration != null && lastNarration.Finished || base.IsFinished();
        }

        protected void RunNarration(Narrations.NarrationDefinition definition)
        {
            lastNarration = Ctx.Deps.NarrationController.Play(definition);
        }

        public override void OnSkip()
        {
            base.OnSkip();
            // Narration is stopped only when the one currently playing belongs to this chapter, so
            // skipping never cuts off another chapter's narration.
            if (Ctx.Deps.NarrationController.IsPlaying(lastNarration))
            {
                Ctx.Deps.NarrationController.StopPlaying();
            }
        }

        [Serializable]
        public abstract class SavedNarrativeChapterState : SavedChapterState
        {
            protected readonly Narrations.Narration.SavedNarrationReference lastNarrationReference;

            protected SavedNarrativeChapterState()
            {
            }

            protected SavedNarrativeChapterState(NarrativeChapter item) : base(item)
            {
                // With no narration started, the reference stays null and loading keeps
                // lastNarration unset.
                if (item.lastNarration != null)
                {
                    lastNarrationReference = new Narrations.Narration.SavedNarrationReference(item.lastNarration);
                }
            }

            protected void LoadBase(NarrativeChapter item)
            {
                base.LoadBase(item);
                if (lastNarrationReference != null)
                {
                    item.lastNarration = lastNarrationReference.Load();
                }
            }
        }
    }

    public abstract class IllustrationChapter : Chapter
    {
        private bool illustrationFinished;
        public override bool ShouldActivate => true;

        public override bool IsFinished()
        {
            return illustrationFinished;
        }

        /// <summary>
        /// The handler is subscribed only while the chapter is active; OnFinish removes it, so
        /// ending one illustration only finishes an active chapter.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.EventManager.IllustrationEnded += IllustrationEnded;
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.EventManager.IllustrationEnded -= IllustrationEnded;
        }

        /// <summary>
        /// Any illustration ending finishes the chapter, whatever its id.
        /// </summary>
        protected virtual void IllustrationEnded(string id)
        {
            illustrationFinished = true;
        }

        [Serializable]
        public abstract class IllustrationChapterSaveState : SavedChapterState
        {
            protected IllustrationChapterSaveState()
            {
            }

            public IllustrationChapterSaveState(Chapter item) : base(item)
            {
            }
        }
    }

    public class EndOfDemoScreen : AbstractModal
    {
        private readonly float effectTime = 1.0f;
        private readonly float hideFadeTime = 0.5f;
        private Sequence hideSequence;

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

        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        private void CreateShowSequence()
        {
            // Left-side tweens start together; Append starts the right group only after the
            // longest left tween (1.1 s with the 0.1 s delay) ends. AutoKill is off so Show can
            // replay the sequence through Restart.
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
            // The bottom group fades first, then the left and right groups together, so base.Hide
            // runs after 1.0 s. AutoKill stays off so the sequence can be restarted on every hide.
            hideSequence = DOTween.Sequence()
                .Append(BottomGroup.DOFade(0, hideFadeTime))
                .Append(LeftGroup.DOFade(0, hideFadeTime))
                .Join(RightGroup.DOFade(0, hideFadeTime))
                .AppendCallback(() => base.Hide())
                .SetAutoKill(false)
                .OnKill(() => { hideSequence = null; });
        }

        /// <summary>
        /// Resets every animated property to its start value so a replayed show runs from the same
        /// layout each time.
        /// </summary>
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
            // The reset runs before the modal becomes visible so the screen never shows its final
            // layout for a frame.
            InitScreen();
            base.Show();
            showSequence.Restart();
        }

        public override void Hide()
        {
            // Completing a running show first keeps its tweens from overwriting the alpha values
            // the hide is fading down.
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

    public class EndOfStoryRushHourBanner : AbstractModal
    {
        private readonly float effectTime = 1.0f;
        /// <summary>
        /// Never assigned, so the banner always slides up to y = 0 from startPosition.
        /// </summary>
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
            // This replaces the sequence built in Awake without killing it; showDelay postpones
            // the fade and slide, while base.Show makes the modal visible at once.
            showSequence = DOTween.Sequence().SetDelay(showDelay)
                .Join(BannerGroup.DOFade(1, effectTime))
                .Join(BannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.OutQuart))
                .SetAutoKill(false)
                .OnKill(() => { showSequence = null; })
                .Play();
        }

        public override void Hide()
        {
            // Completing a running show first makes the hide start from the fully shown state
            // instead of fighting the show tweens on the same properties.
            if (showSequence.IsPlaying())
            {
                showSequence.Complete();
            }

            hideSequence.Restart();
        }
    }

    public class EndOfStoryScreen : AbstractModal
    {
        private readonly float effectTime = 1.0f;
        private readonly float hideFadeTime = 0.5f;
        private Sequence hideSequence;

        private readonly float GameLinksBeginPosition = 200f;

        [Header("Text")] 
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI DescriptionText;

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
            CreateHideSequence();
            InitScreen();
        }

        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        private void CreateShowSequence()
        {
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
        }

        public override void Show()
        {
            // Game time stays stopped for as long as this screen is open; Hide clears the flag.
            Ctx.Deps.GameControllers.TimeController.Stopped = true;
            
            InitScreen();
            base.Show();
            showSequence.Restart();
        }

        public override void Hide()
        {
            // Time resumes as soon as hiding begins, not when the fade ends.
            Ctx.Deps.GameControllers.TimeController.Stopped = false;

            if (showSequence.IsPlaying())
            {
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
                hideSequence.OnComplete(null);
                Ctx.Deps.GameController.SaveGameAndWait(s =>
                    Ctx.Deps.GameController.RestartLevel());
            }).Restart();
        }
    }

    public class MultipleChapterNarrations
    {
        private readonly Dictionary<string, bool> narrations = new Dictionary<string, bool>();

        public int NarrationsCount => narrations.Count;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each key can be registered only once.
        /// </summary>
        public MultipleChapterNarrations WithNarration(string narrationKey, bool narrationPlayedState = false)
        {
            narrations.Add(narrationKey, narrationPlayedState);
            return this;
        }

        public string GetNextRandomNarration()
        {
            // Once every narration has been played, all flags reset to false so a new round
            // starts; repeats happen only across rounds, never within one. With no narrations
            // registered, All is true on the empty set and the list below stays empty, so Range(0,
            // 0) returns 0 and indexing throws.
            if (narrations.All(narration => narration.Value))
            {
                narrations.Keys.ToList().ForEach(key => narrations[key] = false);
            }
            
            var notPlayedNarrations = narrations.Where(narration => !narration.Value).Select(pair => pair.Key).ToList();
            // Range with int arguments excludes the upper bound, so with 3 unplayed keys the index
            // is 0, 1 or 2.
            var selectedNarration = notPlayedNarrations[UnityEngine.Random.Range(0, notPlayedNarrations.Count)];

            MarkNarrationAsPlayed(selectedNarration);
            return selectedNarration;
        }

        public void MarkNarrationAsPlayed(string narrationKey)
        {
            // The indexer adds a key that is not registered, and that key then joins the random
            // pool.
            narrations[narrationKey] = true;
        }

        public SavedMultipleChapterNarrationsState GetSavedState()
        {
            return new SavedMultipleChapterNarrationsState(this);
        }

        [Serializable]
        public class SavedMultipleChapterNarrationsState
        {
            private Dictionary<string, bool> narrations = new Dictionary<string, bool>();

            private SavedMultipleChapterNarrationsState()
            {
            }

            public SavedMultipleChapterNarrationsState(MultipleChapterNarrations item)
            {
                item.narrations.ForEach(narration => { narrations.Add(narration.Key, narration.Value); });
            }

            /// <summary>
            /// Only keys already registered on the item are restored; saved keys the item lacks are
            /// ignored, and registered keys missing from the save keep their flags. A null
            /// dictionary leaves the item untouched.
            /// </summary>
            public void Load(MultipleChapterNarrations item)
            {
                narrations?.ForEach(narration =>
                {
                    if (item.narrations.ContainsKey(narration.Key))
                    {
                        item.narrations[narration.Key] = narration.Value;
                    }
                });
            }
        }
    }
}
