/*
 * Drives one map entry in a Unity menu list: it shows a level's name, screenshot, difficulty and
 * completion icons, marker icons, a detail panel and action buttons. SetItemLevelDefinition fills
 * the item from a LevelDefinition and from stored progress by assigning properties. Most setters
 * skip a repeated value and then call a matching *Changed method, which rewrites text or icons or
 * starts a DOTween sequence that slides or fades a section. Pointer and selection events raise and
 * highlight the item, then lower it again. Handlers subscribed to Deps.EventManager in OnEnable
 * and removed in OnDisable toggle visibility and refresh difficulty and completion.
 */
using System;
using System.Collections;
using DG.Tweening;
using Game.Configuration;
using Game.Level;
using UIElements;
using UnityEngine.UI;
using Game;
using Game.Hud.LeftPanel;
using static Game.Level.StorageController;
using Game.Score;
using InputControl;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;
using Object = System.Object;
using Random = UnityEngine.Random;

namespace Game.Hud.MainMenu
{
    /// <summary>
    /// ExecuteInEditMode makes Unity run Awake, OnEnable and OnDisable in the editor as well, so
    /// the colour setup and event subscriptions below also run outside play mode.
    /// </summary>
    [Serializable]
    [ExecuteInEditMode]
    public class MapItemBase<IItem> : AbstractListPanelItem<IItem>, IPointerEnterHandler, IPointerExitHandler, INavigationItem
    {
        /// <summary>
        /// While one of these lock flags is true, the matching property setter ignores every
        /// assignment, including those made by the global visibility events.
        /// </summary>
        public bool LockDetailsShownState;
        public bool LockActionsShownState;
        public bool LockCompletionShownState;
        public bool LockDifficultyShownState;

        [Header("UI Elements")]
        [SerializeField]
        protected TextMeshProUGUI mapNameText;

        [SerializeField]
        protected Image screenshotBorder;

        [SerializeField]
        protected ImageView mapScreenshot;

        /// <summary>
        /// Fallback texture that UpdateScreenshot uses when the level has no Uuid and no save
        /// screenshot was loaded.
        /// </summary>
        [SerializeField]
        private Texture2D defaultScreenshot;

        [SerializeField]
        protected NavigationUI navigationUI;

        /// <summary>
        /// SetItemLevelDefinition hides this banner each time a level is assigned.
        /// </summary>
        [SerializeField]
        private CanvasGroup railRouteBanner;

        /// <summary>
        /// ActionsVisibilityChanged fades the alpha of this group between 0 and 1.
        /// </summary>
        [Space, SerializeField]
        protected CanvasGroup actionsSectionGroup;

        [SerializeField]
        private RectTransform detailSection;

        [SerializeField]
        private RectTransform difficultyIndicatorSection;

        [SerializeField]
        private RectTransform completionIndicatorSection;

        [SerializeField]
        protected RectTransform backgroundSection;

        /// <summary>
        /// Activated with alpha 1 at once when actions are shown, and deactivated only after the
        /// fade-out of actionsSectionGroup finishes.
        /// </summary>
        [Space, SerializeField]
        protected CanvasGroup mainActionsGroup;

        /// <summary>
        /// Holds one DifficultyIcon per filled difficulty point, and the inactive text holds the
        /// rest of the five slots.
        /// </summary>
        [Header("UI Elements - Indicators")]
        [SerializeField]
        private TextMeshProUGUI difficultyIndicatorsActive;

        [SerializeField]
        private TextMeshProUGUI difficultyIndicatorsInactive;

        /// <summary>
        /// Same split as the difficulty texts, but over completionRange slots instead of a fixed
        /// five.
        /// </summary>
        [Space, SerializeField]
        private TextMeshProUGUI completionIndicatorsActive;

        [SerializeField]
        private TextMeshProUGUI completionIndicatorsInactive;

        /// <summary>
        /// CompletionChanged shows both diamond objects only for the Economy scoring model; the
        /// active one also needs the diamond to be achieved.
        /// </summary>
        [Space, SerializeField]
        private GameObject diamondRewardActive;

        [SerializeField]
        private GameObject diamondRewardInactive;

        [Space, SerializeField]
        private GameObject mapAuthorIcon;

        [SerializeField]
        private GameObject mapDownloadedIcon;

        [Space, SerializeField]
        private GameObject favoritedIcon;

        /// <summary>
        /// RandomisedPlaytroughChanged sets the colour of this text, and SetItemLevelDefinition
        /// hides its GameObject.
        /// </summary>
        [SerializeField]
        protected TextMeshProUGUI randomisedIcon;

        /// <summary>
        /// Receives the level and the detail type from SetItemLevelDefinition; RefreshDifficulty
        /// compares its ShownLevel with the current level.
        /// </summary>
        [Space, SerializeField]
        protected MapDetail mapDetail;


        /// <summary>
        /// Its StringReference is swapped between the two localized strings below when
        /// RandomisedPlaytough changes.
        /// </summary>
        [Header("Localization")]
        [SerializeField]
        private LocalizeStringEvent randomisedPlaytroughTooltipString;

        [SerializeField]
        private CachedLocalizedString lsPlaytroughRandomised;

        [SerializeField]
        private CachedLocalizedString lsPlaytroughNotRandomised;

        /// <summary>
        /// Filled with Difficulty as its argument to build the difficulty tooltip text.
        /// </summary>
        [SerializeField]
        private CachedLocalizedString LsDifficulty;


        /// <summary>
        /// RefreshMapNameTooltip enables this tooltip only when the name text overflows its box.
        /// </summary>
        [Header("Tooltips")]
        [SerializeField]
        protected Tooltip mapNameTooltip;

        [SerializeField]
        private Tooltip difficultyTooltip;

        /// <summary>
        /// Both completion tooltips receive the same (completion, completionRange) localization
        /// parameters.
        /// </summary>
        [SerializeField]
        private Tooltip completionTooltipActive;

        [SerializeField]
        private Tooltip completionTooltipInactive;

        /// <summary>
        /// SetItemLevelDefinition disables this tooltip for every newly assigned level.
        /// </summary>
        [SerializeField]
        protected Tooltip availableInFullGameTooltip;

        /// <summary>
        /// SelectMap moves backgroundSection to -PressOffset on Y, and OnPointerExit moves it back
        /// to 0.
        /// </summary>
        protected const float PressOffset = 10f;
        /// <summary>
        /// Anchored positions for sliding sections: details move on Y and difficulty on X (visible
        /// 10, hidden -30), while completion uses the negated values (visible -10, hidden 30) and
        /// so slides in from the other side.
        /// </summary>
        protected const float ElementsVisiblePosition = 10f;
        protected const float ElementsHiddenPosition = -30f;
        /// <summary>
        /// AnimationTime times the section slides; PressAnimationTime times the select highlight
        /// and the fades of the action group.
        /// </summary>
        protected const float AnimationTime = 0.4f;
        protected const float PressAnimationTime = 0.1f;

        /// <summary>
        /// DifficultyChanged and CompletionChanged repeat these glyph strings once per slot.
        /// </summary>
        private const string DifficultyIcon = "\uF238";
        private const string CompletionIcon = "\uF005";

        [Header("Configuration")]
        [SerializeField]
        protected ColorsProfile defaultColors;

        /// <summary>
        /// When an override flag is false, Awake replaces the matching inspector colour with the
        /// shared value from Deps.Colors; when it is true, the inspector colour is kept.
        /// </summary>
        [SerializeField]
        protected bool overrideDefaultBorderColor;

        [SerializeField]
        protected bool overrideHighlightBorderColor;

        [SerializeField]
        protected bool overrideDisabledBorderColor;

        [SerializeField]
        protected bool overrideGoldBorderColor;

        /// <summary>
        /// The border takes the gold colour once completion is full, the disabled colour on exit
        /// while the item is disabled for story mode or demo, and the default colour otherwise.
        /// </summary>
        [SerializeField]
        protected Color defaultBorderColor;

        [SerializeField]
        protected Color highlightBorderColor;

        [SerializeField]
        protected Color disabledBorderColor;

        [SerializeField]
        protected Color goldBorderColor;

        /// <summary>
        /// These follow the same override rule for the colour of the randomised icon.
        /// </summary>
        [Space, SerializeField]
        protected bool overrideRandomisedPlaytroughColor;

        [SerializeField]
        protected bool overrideNonRandomisedPlaytroughColor;

        [SerializeField]
        protected Color randomisedPlaytroughColor;

        [SerializeField]
        protected Color nonRandomisedPlaytroughColor;

        /// <summary>
        /// Backing field of DetailsShown; it is protected so derived items can read it without
        /// going through the lock check.
        /// </summary>
        [Space, SerializeField]
        protected bool detailsShown = false;

        /// <summary>
        /// When false, OnPointerEnter and OnPointerExit return at once and the item ignores hover.
        /// </summary>
        [Header("Map item state")]
        [SerializeField]
        private bool interactable = true;

        [SerializeField]
        private bool actionsShown;

        [SerializeField]
        private bool completionShown;

        [SerializeField]
        private bool difficultyShown;

        [SerializeField]
        private bool favorited;

        [SerializeField]
        private bool randomisedPlaytrough;

        [SerializeField]
        private bool isAuthor;

        [SerializeField]
        private bool mapIsDownloaded;

        /// <summary>
        /// DifficultyChanged always draws five slots, so the inspector range keeps difficulty
        /// within them; for example 2 gives two active and three inactive icons.
        /// </summary>
        [SerializeField, Range(0, 5)]
        private int difficulty;

        /// <summary>
        /// Count of earned completion icons, compared against completionRange.
        /// </summary>
        [SerializeField, Range(0, 3)]
        private int completion;

        /// <summary>
        /// Exposes the Selectable used for menu navigation of this item.
        /// </summary>
        public NavigationUI MapSelectable => navigationUI;

        /// <summary>
        /// The setter returns at once on an unchanged value or while locked; otherwise it stores
        /// the value and starts the detail slide.
        /// </summary>
        public bool DetailsShown
        {
            get => detailsShown;
            set
            {
                if (detailsShown == value || LockDetailsShownState) return;

                detailsShown = value;
                DetailVisibilityChanged();
            }
        }

        public bool ActionsShown
        {
            get => actionsShown;
            set
            {
                if (actionsShown == value || LockActionsShownState) return;

                actionsShown = value;

                ActionsVisibilityChanged();
            }
        }

        public bool CompletionShown
        {
            get => completionShown;
            set
            {
                if (completionShown == value || LockCompletionShownState) return;

                completionShown = value;
                CompletionVisibilityChanged();
            }
        }

        public bool DifficultyShown
        {
            get => difficultyShown;
            set
            {
                if (difficultyShown == value || LockDifficultyShownState) return;

                difficultyShown = value;
                DifficultyVisibilityChanged();
            }
        }

        /// <summary>
        /// Unlike the visibility properties, the marker setters below have no lock and only toggle
        /// an icon or a colour.
        /// </summary>
        public bool Favorited
        {
            get => favorited;
            set
            {
                if (favorited == value) return;

                favorited = value;
                FavoritedChanged();
            }
        }

        public bool RandomisedPlaytough
        {
            get => randomisedPlaytrough;
            set
            {
                if (randomisedPlaytrough == value) return;

                randomisedPlaytrough = value;
                RandomisedPlaytroughChanged();
            }
        }

        public bool IsAuthor
        {
            get => isAuthor;
            set
            {
                if (isAuthor == value) return;

                isAuthor = value;
                IsAuthorChanged();
            }
        }

        public bool MapIsDownloaded
        {
            get => mapIsDownloaded;
            set
            {
                if (mapIsDownloaded == value) return;

                mapIsDownloaded = value;
                MapIsDownloadedChanged();
            }
        }

        public int Difficulty
        {
            get => difficulty;
            set
            {
                if (difficulty == value) return;

                difficulty = value;
                DifficultyChanged();
            }
        }

        /// <summary>
        /// The getter builds a new tuple of (earned, range) on each read. The setter has no
        /// equality check, so every assignment reruns CompletionChanged and refreshes the icons and
        /// diamonds even when the values are unchanged.
        /// </summary>
        public Tuple<int, int> Completion
        {
            get => new(completion, completionRange);
            set
            {
                completion = value.Item1;
                completionRange = value.Item2;
                CompletionChanged();
            }
        }

        /// <summary>
        /// Number of completion slots; it is set only through Completion and starts at 0, so no
        /// icons are drawn before the first assignment.
        /// </summary>
        private int completionRange;

        /// <summary>
        /// Each running section animation is held here and cleared when it completes; the *Changed
        /// methods call Complete on the previous sequence first, so its end callbacks (such as
        /// deactivating a section) run before the new one starts.
        /// </summary>
        private Sequence detailAnimation;
        private Sequence completionAnimation;
        private Sequence difficultyAnimation;

        protected Sequence selectedAnimation;
        protected Sequence actionsAnimation;
        protected Sequence secondaryActionsAnimation;
        /// <summary>
        /// Set true when actions are shown; cleared on pointer exit, or one frame after
        /// CancelActions.
        /// </summary>
        public bool actionsSelected { get; protected set; }

        /// <summary>
        /// When either flag is true, hover highlights the item but does not show actions, and exit
        /// uses the disabled border colour; SetItemLevelDefinition resets both to false.
        /// </summary>
        private bool disabledForStoryMode;
        private bool disabledForDemo;
        /// <summary>
        /// While true, OnDeselect keeps the item highlighted; Details, CancelActions, tab switches
        /// and CheckAnyActionStillSelected clear it.
        /// </summary>
        protected bool keepInSelectState;

        /// <summary>
        /// Once set, a pending UpdateScreenshot coroutine stops before it can overwrite the custom
        /// texture.
        /// </summary>
        protected bool usingCustomScreenshot;

        /// <summary>
        /// Null until SetItemLevelDefinition runs, so UpdateCompletion and OnStarAwarded do nothing
        /// before then.
        /// </summary>
        [CanBeNull]
        private LevelDefinition shownLevel;

        /// <summary>
        /// Passed with the level to every storage, score and demand lookup, so the same level can
        /// have separate progress per discriminator.
        /// </summary>
        [CanBeNull]
        public string Discriminator { get; set; }

        /// <summary>
        /// The colours are resolved before base.Awake runs. ActionsShown = false only has an effect
        /// if the serialized actionsShown was true; in that case it plays the fade-out and
        /// deactivates the main actions.
        /// </summary>
        protected override void Awake()
        {
            Discriminator = null;

            if (!overrideDefaultBorderColor)
            {
                defaultBorderColor = Deps.Colors.ContentDefaultColor;
            }

            if (!overrideHighlightBorderColor)
            {
                highlightBorderColor = Deps.Colors.ContentHighlightColor;
            }

            if (!overrideDisabledBorderColor)
            {
                disabledBorderColor = Deps.Colors.ContentDisabledColor;
            }

            if (!overrideGoldBorderColor)
            {
                goldBorderColor = Deps.Colors.CompletedColor;
            }

            if (!overrideRandomisedPlaytroughColor)
            {
                randomisedPlaytroughColor = Deps.Colors.ContentDefaultColor;
            }

            if (!overrideNonRandomisedPlaytroughColor)
            {
                nonRandomisedPlaytroughColor = Deps.Colors.ContentDisabledColor;
            }

            base.Awake();

            ActionsShown = false;
        }

        /// <summary>
        /// Every subscription made here is removed in OnDisable, so only enabled items react to the
        /// global events.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            Deps.EventManager.DetailVisibilityChanged += SetDetailVisibility;
            Deps.EventManager.DifficultyVisibilityChanged += SetDifficultyVisibility;
            Deps.EventManager.CompletionVisibilityChanged += SetCompletionVisibility;

            Deps.EventManager.MenuTabSwitched += DeselectOnTabSwitch;
            Deps.EventManager.MenuSubTabSwitched += DeselectOnTabSwitch;

            Deps.EventManager.GameSaved += RefreshDifficulty;
            Deps.EventManager.StarAwarded += OnStarAwarded;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // This applies when the item is the EventSystem's selection or is being held selected.
            // OnDeselect reverses the highlight only when keepInSelectState is false, but in both
            // cases any running selection animation is jumped to its end state.
            if (keepInSelectState || EventSystem.current?.currentSelectedGameObject == gameObject)
            {
                OnDeselect(null);
                selectedAnimation?.Complete();
            }

            Deps.EventManager.DetailVisibilityChanged -= SetDetailVisibility;
            Deps.EventManager.DifficultyVisibilityChanged -= SetDifficultyVisibility;
            Deps.EventManager.CompletionVisibilityChanged -= SetCompletionVisibility;

            Deps.EventManager.MenuTabSwitched -= DeselectOnTabSwitch;
            Deps.EventManager.MenuSubTabSwitched -= DeselectOnTabSwitch;

            Deps.EventManager.GameSaved -= RefreshDifficulty;
            Deps.EventManager.StarAwarded -= OnStarAwarded;
        }

        /// <summary>
        /// Runs on each game save, but only the item whose mapDetail shows the currently loaded
        /// level copies that level's difficulty.
        /// </summary>
        private void RefreshDifficulty()
        {
            LevelDefinition selected = Deps.LevelController.CurrentLevel.LevelDefinition;
            if (!object.Equals(mapDetail.ShownLevel, selected))
                return;
            Difficulty = selected.Difficulty;
        }

        /// <summary>
        /// Matches the awarded level by Uuid, not by reference, before recomputing completion.
        /// </summary>
        private void OnStarAwarded(LevelDefinition level)
        {
            if (shownLevel == null || shownLevel.Uuid != level.Uuid)
                return;
            UpdateCompletion();
        }

        /// <summary>
        /// Kill stops every sequence without completing it, so no tween or callback touches this
        /// object after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            actionsAnimation?.Kill();
            detailAnimation?.Kill();
            completionAnimation?.Kill();
            difficultyAnimation?.Kill();
            secondaryActionsAnimation?.Kill();
            selectedAnimation?.Kill();
        }

        /// <summary>
        /// Goes through the property, so the lock flag and the unchanged-value check still apply.
        /// </summary>
        protected virtual void SetDetailVisibility(bool shown)
        {
            DetailsShown = shown;
        }

        /// <summary>
        /// Acts only while completion is already shown, so this global event can hide the
        /// completion section but never show it; only UpdateCompletion shows it.
        /// </summary>
        protected virtual void SetCompletionVisibility(bool shown)
        {
            if (!CompletionShown) return;
            CompletionShown = shown;
        }

        protected virtual void SetDifficultyVisibility(bool shown)
        {
            DifficultyShown = shown;
        }


        /// <summary>
        /// Showing activates detailSection first and then slides it on Y to 10 over 0.4 s. Hiding
        /// slides it to -30 and deactivates it in the final callback, so the section stays visible
        /// throughout the slide.
        /// </summary>
        private void DetailVisibilityChanged()
        {
            detailAnimation?.Complete();
            detailAnimation = DOTween.Sequence().OnComplete(() =>
            {
                detailAnimation = null;
            });

            if (DetailsShown)
            {
                detailAnimation = DOTween.Sequence()
                    .PrependCallback(() =>
                    {
                        detailSection.gameObject.SetActive(true);
                    })
                    .Join(
                        detailSection
                            .DOAnchorPosY(
                                ElementsVisiblePosition,
                                AnimationTime
                            )
                            .SetEase(Ease.InOutSine)
                    )
                    .Play();

                return;
            }

            detailAnimation
                .Join(
                    detailSection
                        .DOAnchorPosY(
                            ElementsHiddenPosition,
                            AnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .AppendCallback(() =>
                {
                    detailAnimation = null;
                    detailSection.gameObject.SetActive(false);
                })
                .Play();
        }

        /// <summary>
        /// Showing makes mainActionsGroup visible at once and fades actionsSectionGroup in over 0.1
        /// s. Hiding fades it out and deactivates mainActionsGroup only afterwards.
        /// </summary>
        protected virtual void ActionsVisibilityChanged()
        {
            actionsAnimation?.Complete();
            actionsAnimation = DOTween.Sequence().OnComplete(() =>
            {
                actionsAnimation = null;
            });

            if (ActionsShown)
            {
                mainActionsGroup.alpha = 1;
                mainActionsGroup.gameObject.SetActive(true);
                actionsSelected = true;

                actionsAnimation
                    .Join(
                        actionsSectionGroup
                            .DOFade(
                                1f,
                                PressAnimationTime
                            )
                            .SetEase(Ease.InOutSine)
                    )
                    .Play();

                return;
            }

            actionsAnimation
                .Join(
                    actionsSectionGroup
                        .DOFade(
                            0f,
                            PressAnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .AppendCallback(() =>
                {
                    mainActionsGroup.gameObject.SetActive(false);
                })
                .Play();
        }

        /// <summary>
        /// Uses negated positions: shown slides X to -10, hidden slides to 30, and the section is
        /// deactivated after the slide.
        /// </summary>
        private void CompletionVisibilityChanged()
        {
            completionAnimation?.Complete();
            completionAnimation = DOTween.Sequence().OnComplete(() =>
            {
                completionAnimation = null;
            });

            if (CompletionShown)
            {
                completionAnimation
                    .PrependCallback(() =>
                    {
                        completionIndicatorSection.gameObject.SetActive(true);
                    })
                    .Join(
                        completionIndicatorSection
                            .DOAnchorPosX(
                                -ElementsVisiblePosition,
                                AnimationTime
                            )
                            .SetEase(Ease.InOutSine)
                    )
                    .Play();

                return;
            }

            completionAnimation
                .Join(
                    completionIndicatorSection
                        .DOAnchorPosX(
                            -ElementsHiddenPosition,
                            AnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .AppendCallback(() =>
                {
                    completionAnimation = null;
                    completionIndicatorSection.gameObject.SetActive(false);
                })
                .Play();
        }

        /// <summary>
        /// Shown activates the section and slides X to 10; hidden slides it to -30 and then
        /// deactivates it.
        /// </summary>
        private void DifficultyVisibilityChanged()
        {
            difficultyAnimation?.Complete();
            difficultyAnimation = DOTween.Sequence().OnComplete(() =>
            {
                difficultyAnimation = null;
            });

            if (DifficultyShown)
            {
                difficultyAnimation
                    .PrependCallback(() =>
                    {
                        difficultyIndicatorSection.gameObject.SetActive(true);
                    })
                    .Join(
                        difficultyIndicatorSection.DOAnchorPosX(
                            ElementsVisiblePosition,
                            AnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                    )
                    .Play();

                return;
            }

            difficultyAnimation
                .Join(
                    difficultyIndicatorSection
                        .DOAnchorPosX(
                            ElementsHiddenPosition,
                            AnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .AppendCallback(() =>
                {
                    difficultyAnimation = null;
                    difficultyIndicatorSection.gameObject.SetActive(false);
                })
                .Play();
        }

        private void FavoritedChanged()
        {
            favoritedIcon.SetActive(Favorited);
        }

        private void RandomisedPlaytroughChanged()
        {
            randomisedIcon.color = RandomisedPlaytough ? randomisedPlaytroughColor : nonRandomisedPlaytroughColor;
            randomisedPlaytroughTooltipString.StringReference = RandomisedPlaytough ? lsPlaytroughRandomised : lsPlaytroughNotRandomised;
        }

        private void IsAuthorChanged()
        {
            mapAuthorIcon.SetActive(IsAuthor);
        }

        private void MapIsDownloadedChanged()
        {
            mapDownloadedIcon.SetActive(MapIsDownloaded);
        }

        /// <summary>
        /// Splits five slots at the difficulty value; for example, difficulty 3 gives three icons
        /// in the active text and two in the inactive text. The tooltip step is skipped when no
        /// difficulty tooltip is assigned.
        /// </summary>
        private void DifficultyChanged()
        {
            string currentDifI = string.Empty;
            string availableDifI = string.Empty;

            for (int i = 0; i < 5; i++)
            {
                if (i < difficulty)
                {
                    currentDifI += DifficultyIcon;
                }
                else
                {
                    availableDifI += DifficultyIcon;
                }
            }

            difficultyIndicatorsActive.text = currentDifI;
            difficultyIndicatorsInactive.text = availableDifI;
            if (difficultyTooltip == null) return;
            // The localized text is passed through StringUtils.ReplaceHighlight inside the
            // callback before it becomes the tooltip text.
            LsDifficulty.FillLocalizedString(text => { difficultyTooltip.Text = StringUtils.ReplaceHighlight(text); }, Difficulty);
        }

        private void CompletionChanged()
        {
            // A null shownLevel gives a null model here, so it takes the hidden branch as well.
            if (shownLevel?.ScoringModel != ScoringModel.Economy)
            {
                diamondRewardInactive.SetActiveWithCheck(false);
                diamondRewardActive.SetActiveWithCheck(false);
            }
            else
            {
                diamondRewardInactive.SetActiveWithCheck(true);
                diamondRewardActive.SetActiveWithCheck(Deps.TransportDemandsController.GetDiamondAchieved(shownLevel, Discriminator));
            }

            string currentCompletionI = string.Empty;
            string availableCompletionI = string.Empty;

            // For example, completion 2 with range 3 gives two active icons and one inactive icon.
            for (int i = 0; i < completionRange; i++)
            {
                if (i < completion)
                {
                    currentCompletionI += CompletionIcon;
                }
                else
                {
                    availableCompletionI += CompletionIcon;
                }
            }

            completionIndicatorsActive.text = currentCompletionI;
            completionIndicatorsInactive.text = availableCompletionI;

            // The section width follows the slot count, so a range of 3 gives a width of 96.
            completionIndicatorSection.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, completionRange * 32);

            // Both completion tooltips get the same two parameters, but only the active one is
            // checked for null.
            if (completionTooltipActive == null) return;
            completionTooltipActive.LocalizationParameters = completionTooltipInactive.LocalizationParameters = new object[] { completion, completionRange };
        }

        /// <summary>
        /// Main entry point for showing a level. shownLevel is set first so that UpdateCompletion
        /// and CompletionChanged read the new level. Because most setters skip unchanged values,
        /// reusing the item for a level with equal values starts no animation for those values.
        /// </summary>
        protected void SetItemLevelDefinition(LevelDefinition levelDefinition, bool even = false)
        {
            shownLevel = levelDefinition;

            mapNameText.text = levelDefinition.Name;
            mapNameTooltip.Text = levelDefinition.Name;
            // The check is deferred to the end of the frame so that TextMeshPro has laid out the
            // new name before its overflow state is read.
            StartCoroutine(RefreshMapNameTooltip());
            Difficulty = levelDefinition.Difficulty;
            DifficultyShown = PlayerSettings.GetMapDifficultyVisibility();

            UpdateCompletion();

            var storage = levelDefinition.Storage;
            // Steam and ModIo storage mark the map as downloaded; Community storage with save/load
            // support marks the player as its author.
            MapIsDownloaded = storage is Storage.Steam or Storage.ModIo;
            IsAuthor = levelDefinition.SaveLoadPossible && storage == Storage.Community;

            Favorited = PlayerSettings.GetFavoriteMaps().Contains(levelDefinition.Uuid);
            // The randomised state is reset to false and its icon hidden for every newly assigned
            // level.
            RandomisedPlaytough = false;
            randomisedIcon.gameObject.SetActive(false);

            // The custom flag is cleared before the coroutine starts so that a previous custom
            // screenshot does not block it; a SetCustomScreenshot call made after this method
            // still wins.
            usingCustomScreenshot = false;
            StartCoroutine(UpdateScreenshot(levelDefinition));

            // Unknown storage always gives no detail type; otherwise the level category chooses
            // it, and any unlisted category also gives None.
            mapDetail.ActiveMapDetail = storage == Storage.Unknown
                ? MapDetailType.None
                : levelDefinition.LevelCategory switch
                {
                    LevelCategory.Waves => MapDetailType.RushHour,
                    LevelCategory.Endless => MapDetailType.Endless,
                    LevelCategory.Timetable => MapDetailType.Timetable,
                    _ => MapDetailType.None
                };

            mapDetail.SetItem(levelDefinition);
            DetailsShown = PlayerSettings.GetMapDetailsVisibility();

            availableInFullGameTooltip.enabled = false;
            railRouteBanner.gameObject.SetActiveWithCheck(false);
            disabledForStoryMode = false;
            disabledForDemo = false;

            // Completing every sequence snaps any animation started above, such as a detail or
            // difficulty slide, to its final state and runs its SetActive callbacks, so a reused
            // item appears settled at once.
            detailAnimation?.Complete();
            completionAnimation?.Complete();
            difficultyAnimation?.Complete();
            selectedAnimation?.Complete();
            actionsAnimation?.Complete();
            secondaryActionsAnimation?.Complete();
        }

        /// <summary>
        /// Maps stored progress to earned slots out of 3, sets the completion visibility for each
        /// scoring model, and then picks the border colour.
        /// </summary>
        private void UpdateCompletion()
        {
            if (shownLevel == null) return;

            switch (shownLevel.ScoringModel)
            {
                case ScoringModel.Score:
                    // Score: a percent of 95 gives 2, exactly 100 gives 3, 85 gives 1, and below
                    // 70 gives 0.
                    double percent = MathUtils.PercentCeiling100(Deps.StorageController.GetScore(shownLevel, Discriminator), shownLevel.PerfectScore);
                    Completion = new(percent >= 90 ? percent == 100 ? 3 : 2 : percent >= 70 ? 1 : 0, 3);

                    CompletionShown = true;

                    break;
                case ScoringModel.RushHour:
                    // RushHour: the count of recorded wave durations is used; 7 gives 2, exactly
                    // 10 gives 3, 3 to 5 give 1, and no saved score gives 0.
                    WavesScore.SavedWavesScore score = Deps.WavesScore.GetSavedWavesScore(shownLevel, Discriminator);

                    if (score == null)
                    {
                        Completion = new(0, 3);
                    }
                    else
                    {
                        int wavesCount = score.WavesDuration.Count;
                        Completion = new(wavesCount >= 6 ? wavesCount == 10 ? 3 : 2 : wavesCount >= 3 ? 1 : 0, 3);
                    }

                    CompletionShown = true;

                    break;
                case ScoringModel.Economy:
                    // Economy uses the stored star count directly and leaves CompletionShown
                    // unchanged.
                    Completion = new(Deps.StorageController.GetStars(shownLevel, Discriminator), 3);

                    break;
                case ScoringModel.None:
                    Completion = new(0, 3);
                    CompletionShown = false;

                    break;
                default:
                    // Any scoring model not listed here throws.
                    throw new ArgumentOutOfRangeException();
            }

            // Gold requires earned slots at least equal to the range and a nonzero range; with the
            // fixed range of 3 here, that means 3 or more.
            screenshotBorder.color = Completion.Item1 >= Completion.Item2 && Completion.Item2 != 0 ? goldBorderColor : defaultBorderColor;
        }

        /// <summary>
        /// Waits until Deps.MenuController.IsEnoughForFrame reports false, then stops if a custom
        /// screenshot was set in the meantime.
        /// </summary>
        protected virtual IEnumerator UpdateScreenshot(LevelDefinition levelDefinition)
        {
            yield return new WaitUntil(() => !Deps.MenuController.IsEnoughForFrame);

            if (usingCustomScreenshot) yield break;

            Texture2D screenshot = null;

            if (levelDefinition.SaveLoadPossible)
            {
                SaveFile saveFile = Deps.StorageController.LastSave(levelDefinition, Discriminator);
                DateTime? switchTime = Deps.StorageController.GetLastFinished(levelDefinition, Discriminator);

                // The save's screenshot is used only if nothing was finished yet or the save was
                // written after the last finish; otherwise the level screenshot is shown.
                if (saveFile != null && (switchTime == null || switchTime < saveFile.LastWriteTime))
                {
                    screenshot = Deps.StorageController.LoadScreenshot(saveFile);
                }
            }

            // This also covers a save screenshot that loaded as null: the level screenshot is used
            // when the level has a Uuid, and defaultScreenshot otherwise.
            screenshot ??= levelDefinition.Uuid != null ? Deps.StorageController.LevelScreenshot(levelDefinition) : defaultScreenshot;

            mapScreenshot.Image.texture = screenshot;
            mapScreenshot.Refresh();
        }

        /// <summary>
        /// Setting the flag makes a still-waiting UpdateScreenshot exit without replacing this
        /// texture.
        /// </summary>
        public void SetCustomScreenshot(Texture texture)
        {
            usingCustomScreenshot = true;
            mapScreenshot.Image.texture = texture;
            mapScreenshot.Refresh();
        }

        /// <summary>
        /// These click hooks do nothing here; derived items override them, and OnSubmit calls
        /// DetailsClicked.
        /// </summary>
        public virtual void PlayClicked()
        {
        }

        public virtual void ContinueClicked()
        {
        }

        public virtual void PlayNewClicked()
        {
        }

        public virtual void DetailsClicked()
        {
        }

        protected void Play(LevelDefinition levelDefinition)
        {
        }

        /// <summary>
        /// After the detail view opens with the list of currently shown maps, the hold is released
        /// and OnPointerExit un-highlights the item and hides its actions.
        /// </summary>
        public void Details(LevelDefinition levelDefinition, Game.Level.IMapSettings startSettings, Texture customScreenshot = null)
        {
            Deps.MenuController.GameMenu.ShowMapDetail(levelDefinition, startSettings, Deps.MenuController.GameMenu.GetShownMaps(), customScreenshot);
            keepInSelectState = false;
            OnPointerExit(null);
        }

        public virtual void PlayNew(LevelDefinition levelDefinition)
        {
            Deps.MenuController.GameMenu.ShowMapDetailNewGame(levelDefinition, null);
        }

        /// <summary>
        /// Returns without loading anything when the level has no save.
        /// </summary>
        public virtual void Continue(LevelDefinition levelDefinition)
        {
            var save = Deps.StorageController.LastSave(levelDefinition, Discriminator);
            if (save == null) return;

            SceneController.Get().LoadSavedGame(save);
        }

        /// <summary>
        /// The highlight always plays for an interactable item, but actions open only when the item
        /// is not disabled for story mode or demo.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!interactable) return;

            SelectMap();

            if (disabledForStoryMode || disabledForDemo) return;
            ActionsShown = true;
        }

        /// <summary>
        /// fromColor is actually the colour the border fades to: gold when complete, disabled when
        /// disabled, and default otherwise. The background returns to Y 0 over 0.1 s.
        /// </summary>
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (!interactable) return;

            Color fromColor = Completion.Item1 >= Completion.Item2 && Completion.Item2 > 0 ? goldBorderColor :
                disabledForStoryMode || disabledForDemo ? disabledBorderColor : defaultBorderColor;

            selectedAnimation?.Complete();

            selectedAnimation = DOTween.Sequence()
                .Join(
                    backgroundSection
                        .DOAnchorPosY(0,
                            PressAnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .Join(
                    screenshotBorder
                        .DOColor(
                            fromColor,
                            PressAnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .OnComplete(() =>
                {
                    selectedAnimation = null;
                })
                .Play();

            // Disabled items never showed actions, so there is nothing to hide.
            if (disabledForStoryMode || disabledForDemo) return;
            ActionsShown = false;
            actionsSelected = false;
        }

        /// <summary>
        /// Keyboard or gamepad selection gives the same highlight as hover, but it does not open
        /// the actions.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            SelectMap();
        }

        /// <summary>
        /// A held selection ignores deselect events until keepInSelectState is cleared.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            if (keepInSelectState) return;
            OnPointerExit(null);
        }

        public virtual void OnSubmit(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
        {
            DetailsClicked();
        }

        public void OnCancel(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
        {
        }

        /// <summary>
        /// OnPointerExit runs before the hold is cleared; it does not read the flag, so the item is
        /// un-highlighted either way.
        /// </summary>
        private void DeselectOnTabSwitch()
        {
            OnPointerExit(null);
            keepInSelectState = false;
        }

        /// <summary>
        /// The check is delayed one frame so that the EventSystem has finished moving the selection
        /// before it is read.
        /// </summary>
        public void ActionButtonDeselected()
        {
            StartCoroutine(CheckAnyActionStillSelected());
        }

        /// <summary>
        /// Navigation focus returns to this item, and actionsSelected is cleared one frame later
        /// rather than at once.
        /// </summary>
        public void CancelActions()
        {
            Deps.InputController.SetNavigationIfActive(gameObject);
            keepInSelectState = false;
            ActionsShown = false;

            StartCoroutine(MarkAsUnselected());
        }

        public virtual void CancelSecondaryActions()
        {
        }

        /// <summary>
        /// Lowers the background by PressOffset (to Y -10) and fades the border to the highlight
        /// colour over 0.1 s, completing any earlier selection animation first.
        /// </summary>
        protected virtual void SelectMap()
        {
            selectedAnimation?.Complete();

            selectedAnimation = DOTween.Sequence()
                .Join(
                    backgroundSection
                        .DOAnchorPosY(
                            -PressOffset,
                            PressAnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .Join(
                    screenshotBorder
                        .DOColor(
                            highlightBorderColor,
                            PressAnimationTime
                        )
                        .SetEase(Ease.InOutSine)
                )
                .OnComplete(() =>
                {
                    selectedAnimation = null;
                })
                .Play();
        }

        protected virtual IEnumerator CheckAnyActionStillSelected()
        {
            yield return null;

            // If nothing is selected, the actions stay open; if any object holds the selection,
            // the actions close and the hold and the Esc-blocking flag are cleared.
            if (EventSystem.current.currentSelectedGameObject == null) yield break;

            keepInSelectState = false;
            ActionsShown = false;
            Deps.InputController.PreventEscClosingMenu = false;
        }

        private IEnumerator MarkAsUnselected()
        {
            yield return null;

            actionsSelected = false;
        }

        /// <summary>
        /// Waits for the end of the frame so that isTextOverflowing reflects the current name.
        /// </summary>
        protected IEnumerator RefreshMapNameTooltip()
        {
            yield return new WaitForEndOfFrame();
            mapNameTooltip.enabled = mapNameText.isTextOverflowing;
        }

        public void OverrideNavigation(Selectable selectionOverride, MoveDirection direction)
        {
            navigationUI.SetExplicitNavigationOverride(selectionOverride, direction);
        }

        /// <summary>
        /// Replacing the navigation with Navigation.defaultNavigation discards all explicit links
        /// set earlier.
        /// </summary>
        public void SetAutomaticNavigation()
        {
            navigationUI.navigation = Navigation.defaultNavigation;
        }

        /// <summary>
        /// Navigation is a struct, so a copy is edited and assigned back. A non-explicit mode is
        /// first replaced by an empty explicit one, which drops its earlier settings; repeated
        /// calls then add one direction each, and any direction other than the four listed throws.
        /// </summary>
        public void SetExplicitNavigation(Selectable explicitNavigation, MoveDirection direction)
        {
            Navigation explicitNav;
            if (navigationUI.navigation.mode != Navigation.Mode.Explicit)
            {
                explicitNav = new()
                {
                    mode = Navigation.Mode.Explicit,
                };
                navigationUI.navigation = explicitNav;
            }

            explicitNav = navigationUI.navigation;
            switch (direction)
            {
                case MoveDirection.Left:
                    explicitNav.selectOnLeft = explicitNavigation;
                    break;
                case MoveDirection.Up:
                    explicitNav.selectOnUp = explicitNavigation;
                    break;
                case MoveDirection.Right:
                    explicitNav.selectOnRight = explicitNavigation;
                    break;
                case MoveDirection.Down:
                    explicitNav.selectOnDown = explicitNavigation;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction));
            }

            navigationUI.navigation = explicitNav;
        }
    }
}
