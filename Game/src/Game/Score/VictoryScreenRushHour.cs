/*
 * Shows the end-of-wave modal for the wave-based mode. Each of the four public entry points (wave
 * won, wave passed, timeout game over, train crash) first resets every widget to a hidden start
 * state in InitScreen. It then fills titles, descriptions and buttons, builds a DOTween show
 * sequence whose timing depends on the star-bar animation, and starts a coroutine that opens the
 * modal after optional camera movement and plays that sequence after the blur delay.
 * RefreshBenchmarkTime rebuilds the benchmark comparison text, record badge, wave-time graph and
 * leaderboard from the benchmark domain held on the shared IncreasingScore controller, and the
 * benchmark and override handlers rerun it. The graph and leaderboard fold-out panels exclude each
 * other, and PlayerSettings remembers which one was last open. Hiding plays a reverse sequence
 * whose final callback unstops game time and calls the base modal hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Achievements;
using Game.Building;
using Game.Context;
using Game.Hud;
using Game.Hud.MainMenu;
using Game.Hud.Score;
using Game.Level;
using Game.Level.Waves;
using Game.Railroad;
using Game.Steam;
using Game.Train;
using Steamworks;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using static Game.Score.IncreasingScore;

namespace Game.Score
{
/// <summary>
/// The state set by the Show* entry points (modalShownForWave, modalShownAfterGameOver,
/// actionOnNextWaveClicked) is read later by the benchmark refresh, the graph highlight and the
/// secondary input action, so every entry point must run InitScreen first.
/// </summary>
public class VictoryScreenRushHour : Hud.Modals.AbstractModal
{
    [SerializeField] private FMODUnity.EventReference victorySound;
    [SerializeField] private FMODUnity.EventReference defaultOpenSound;
    [SerializeField] private RectTransform titleRect;
    [SerializeField] private TextMeshProUGUI titleText;
    
    [Header("Score")]
    [SerializeField] private CanvasGroup scoreGroup;
    [SerializeField] private TextMeshProUGUI scoreText;
    
    [Space]
    [SerializeField] private CanvasGroup starRewardGroup;
    [SerializeField] private RectTransform starRewardBarRect;
    [SerializeField] private StarRewardBar starRewardBar;

    /// <summary>
    /// Seconds used by most show-sequence fades and slides; hideFadeTime is the single duration
    /// shared by every tween in the hide sequence.
    /// </summary>
    private readonly float effectTime = 1.0f;
    private readonly float hideFadeTime = 0.5f;
    /// <summary>
    /// Seconds ShowSequenceAfterBlur waits between opening the modal and restarting the show
    /// sequence.
    /// </summary>
    private readonly float sequenceDelayForBlur = 1.5f;
    /// <summary>
    /// Extra seconds to wait before opening the modal when the camera has just been sent to a
    /// failed station or a crashed train.
    /// </summary>
    private readonly float sequenceDelayForCameraZoom = 1f;
    /// <summary>
    /// Extra wait before opening when a station was unlocked. The same value also delays the
    /// station sign update, so the sign changes just as the modal opens.
    /// </summary>
    private readonly float sequenceDelayForStationUnlockZoom = 4f;
    
    /// <summary>
    /// Anchored Y targets for the button row: -250 while hidden, -50 once the show sequence slides
    /// it in.
    /// </summary>
    private readonly float buttonsOffscreenPos = -250f;
    private readonly float buttonsOnscreenPos = -50f;
    /// <summary>
    /// Anchored Y targets for the title: 100 while hidden and -100 when shown, so it slides down
    /// into view.
    /// </summary>
    private readonly float titleOffscreenPos = 100;
    private readonly float titleOnscreenPos = -100;
    /// <summary>
    /// Anchored Y targets for the map voting block: 170 while hidden, 15 when shown.
    /// </summary>
    private readonly float votingOffscreenPos = 170f;
    private readonly float votingOnscreenPos = 15f;
    
    [Space]
    [SerializeField] private CanvasGroup textSectionGroup;
    [SerializeField] private GameObject benchmarkComparisonSection;
    [SerializeField] private TextMeshProUGUI timeLeftText;
    [SerializeField] private TextMeshProUGUI descriptionText;
    [SerializeField] private TextMeshProUGUI benchmarkTimeComparisonText;
    [SerializeField] private GameObject resetBenchmarkOverrideButton;
    [SerializeField] private TextMeshProUGUI percentileText;

    [Space]
    [SerializeField] private GameObject recordAndSubmissionSection;
    [SerializeField] private CanvasGroup recordAndSubmissionGroup;
    [SerializeField] private TextMeshProUGUI newRecordText;
    [SerializeField] private GameObject newRecordSection;
    [SerializeField] private GameObject scoreSubmissionDisabledSection;

    [Header("Unlocked Items")]
    [SerializeField] private CanvasGroup unlockedItemsGroup;
    [SerializeField] private GameObject unlockedStationSection;
    [SerializeField] private GameObject unlockedBuildItemsSection;
    [SerializeField] private StationSignUi unlockedStationUI;
    [SerializeField] private UnlockedItemList unlockedBuildItemList;

    [Header("Buttons")]
    [SerializeField] private CanvasGroup buttonsGroup;
    [SerializeField] private RectTransform buttonsRect;
    [SerializeField] private GameObject mainMenuButton;
    [SerializeField] private GameObject restartButton;
    [SerializeField] private GameObject startNextWaveButton;
    [SerializeField] private GameObject loadLastSaveButton;
    [SerializeField] private GameObject showSavesButton;
    [SerializeField] private CustomCheckbox muteNarrationsCheckbox;

    [Header("Voting")]
    [SerializeField] private CanvasGroup mapVotingGroup;
    [SerializeField] private RectTransform mapVotingRect;
    [SerializeField] private GameObject votingPanel;
    [SerializeField] private MapVoting mapVoting;

    /// <summary>
    /// Both sequences are built with auto-kill off so they can be restarted. Their OnKill callbacks
    /// set the field back to null when the linked game object is disabled.
    /// </summary>
    private Sequence showSequence;
    private Sequence hideSequence;
    
    /// <summary>
    /// Fold-out sequences. The graph and leaderboard show sequences are built once in Awake; the
    /// fold-out hide sequence is rebuilt each time it is needed.
    /// </summary>
    private Sequence showGraphContentSequence;
    private Sequence showLeaderboardContentSequence;
    private Sequence hideFoldoutPanelsSequence;

    /// <summary>
    /// Wave the modal refers to: -1 after InitScreen, 10 on a win, the completed wave on a pass,
    /// and the current script's wave ordinal on game over. It selects the benchmark wave, the
    /// highlighted graph point and the secondary-action target.
    /// </summary>
    private int modalShownForWave;
    /// <summary>
    /// True after a timeout or crash. It suppresses the comparison text and sends the secondary
    /// action to the main menu.
    /// </summary>
    private bool modalShownAfterGameOver;
    /// <summary>
    /// Callback stored by ShowWavesNext and invoked by NextWaveClicked before hiding; InitScreen
    /// clears it.
    /// </summary>
    private Action actionOnNextWaveClicked;

    [Header("Graph")]
    [SerializeField] private RectTransform graphSidePanelRect;
    [SerializeField] private RectTransform graphContentRect;
    [SerializeField] private CanvasGroup graphGroup;
    [SerializeField] private ToggleButton graphPanelToggle;
    [SerializeField] private TextMeshProUGUI graphSidePanelIcon;
    [SerializeField] private GraphIntTimeSpan waveBenchmarksGraph;
    [SerializeField] private ToggleButton graphBenchmarkGlobalToggle;
    [SerializeField] private ToggleButton graphBenchmarkFriendsToggle;
    [SerializeField] private ToggleButton graphBenchmarkPersonalToggle;

    [Header("Leaderboard")]
    [SerializeField] private RectTransform leaderboardSidePanelRect;
    [SerializeField] private RectTransform leaderboardContentRect;
    [SerializeField] private CanvasGroup leaderboardGroup;
    [SerializeField] private ToggleButton leaderboardPanelToggle;
    [SerializeField] private TextMeshProUGUI leaderboardSidePanelIcon;
    [SerializeField] private LeaderboardPanelRushHour leaderboardList;
    [SerializeField] private ToggleButton leaderboardBenchmarkGlobalToggle;
    [SerializeField] private ToggleButton leaderboardBenchmarkFriendsToggle;
    [SerializeField] private ToggleButton leaderboardBenchmarkPersonalToggle;

    [Header("Localizations")]
    [SerializeField] private CachedLocalizedString lsPassedTitle;
    [SerializeField] private CachedLocalizedString lsWonTitle;
    [SerializeField] private CachedLocalizedString lsGameOverTitle;
    [SerializeField] private CachedLocalizedString lsGameOverTrainCollisionTitle;
    
    [Space]
    [SerializeField] private CachedLocalizedString lsScoreText;
    [SerializeField] private CachedLocalizedString lsWavesType;
    [SerializeField] private CachedLocalizedString lsTimeLeft;
    
    [Space]
    [SerializeField] private CachedLocalizedString lsPassedDescription;
    [SerializeField] private CachedLocalizedString lsWonDescription;
    [SerializeField] private CachedLocalizedString lsGameOverDescription;
    [SerializeField] private CachedLocalizedString lsGameOverTrainCollisionDescription;
    [SerializeField] private CachedLocalizedString lsGameOverTrainWentOffTrackDescription;
    
    [Space]
    [SerializeField] private CachedLocalizedString lsNewRecord;
    [SerializeField] private CachedLocalizedString lsFasterThan;
    [SerializeField] private CachedLocalizedString lsEqualTo;
    [SerializeField] private CachedLocalizedString lsSlowerThan;
    [SerializeField] private CachedLocalizedString lsYourBestGame;
    [SerializeField] private CachedLocalizedString lsMedian;
    [SerializeField] private CachedLocalizedString lsOnWaveNumber;
    
    [Space]
    [SerializeField] private CachedLocalizedString lsPercentileText;
    
    // graph legends
    [SerializeField] private CachedLocalizedString lsBenchmarkPersonal;
    [SerializeField] private CachedLocalizedString lsBenchmarkFriends;
    [SerializeField] private CachedLocalizedString lsWorldRecord;
    
    // graph axes
    [SerializeField] private CachedLocalizedString lsBenchmarkGraphXDescription;
    [SerializeField] private CachedLocalizedString lsBenchmarkGraphYDescription;
    [SerializeField] private CachedLocalizedString lsCurrentTime;
    [SerializeField] private CachedLocalizedString lsNoRecordFound;

    /// <summary>
    /// Two thirds of the Content rect width; for example, a 1200-unit wide content gives 1200 - 400
    /// = 800. This value is used both as the panel width and as the open slide distance.
    /// </summary>
    private float foldoutWidth => ((RectTransform)Content.transform).rect.width - ((RectTransform)Content.transform).rect.width / 3f;
    
    /// <summary>
    /// The domain lives on the shared IncreasingScore controller, so a choice made here persists
    /// beyond this modal and is read by its other queries.
    /// </summary>
    private BenchmarkDomain currentBenchmarkDomain
    {
        get => Ctx.Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain;
        set => Ctx.Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = value;
    }
    
    /// <summary>
    /// Icon glyph strings for the two side-panel buttons. Each fold-out state writes a specific
    /// pair of them, and InitScreen writes the closed pair.
    /// </summary>
    private readonly string chevronLeftIcon = "\uF053";
    private readonly string chevronRightIcon = "\uF054";

    /// <summary>
    /// Sequences must exist before any Show* call, because those calls restart them. The settings
    /// subscription keeps the fold-out width in step with resolution changes, and the secondary
    /// input action routes to the next wave or the main menu.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        CreateSequences();
        // Clicking a leaderboard row makes that entry the benchmark override for the current
        // domain.
        leaderboardList.OnItemClick += SetBenchmarkOverride;
        
        Ctx.Deps.EventManager.SettingsChanged += SetFoldoutPanelSize;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.performed += OnSecondaryAction;
    }

    /// <summary>
    /// Builds a half-second tween that closes both fold-outs at once. It resets both toggles
    /// without firing their handlers and makes both panels non-interactive before they fade, so
    /// clicks cannot reach a disappearing panel.
    /// </summary>
    private void CreateHideSequence()
    {
        hideFoldoutPanelsSequence = DOTween.Sequence()
            .PrependCallback(() =>
            {
                graphSidePanelIcon.text = chevronLeftIcon;
                leaderboardSidePanelIcon.text = chevronRightIcon;
                
                leaderboardPanelToggle.SetIsOnWithoutNotify(false);
                graphPanelToggle.SetIsOnWithoutNotify(false);
                
                graphGroup.interactable = false;
                graphGroup.blocksRaycasts = false;
                
                leaderboardGroup.interactable = false;
                leaderboardGroup.blocksRaycasts = false;

                // Navigation returns to the modal's first selected button, because the panel that
                // held focus is being disabled.
                Ctx.Deps.InputController.SetNavigationIfActive(FirstSelected.gameObject);
            })
            .Join(graphGroup.DOFade(0f, 0.5f))
            .Join(graphContentRect.DOAnchorPosX(-100f, 0.5f))
            
            .Join(leaderboardGroup.DOFade(0f, 0.5f))
            .Join(leaderboardContentRect.DOAnchorPosX(100f, 0.5f))
            .SetLink(gameObject, LinkBehaviour.KillOnDisable)
            .SetAutoKill(false)
            .OnKill(() => { hideFoldoutPanelsSequence = null; });
    }

    /// <summary>
    /// Builds the reusable fold-out show sequences and the modal hide sequence. The fold-out end
    /// positions use foldoutWidth as it is when this runs.
    /// </summary>
    private void CreateSequences()
    {
        // Opening the graph always closes the leaderboard in the same half second, sliding it back
        // to 100 and fading it out, so only one panel is visible at a time.
        showGraphContentSequence = DOTween.Sequence()
            .PrependCallback(() =>
            {
                leaderboardSidePanelIcon.text = chevronRightIcon;
                graphSidePanelIcon.text = chevronRightIcon;
                leaderboardPanelToggle.SetIsOnWithoutNotify(false);

                // Both flags are written so that at most one panel is remembered as last shown,
                // which the show sequence reads to reopen it.
                PlayerSettings.SetVictoryScreenLeaderboardLastShown(false);
                PlayerSettings.SetVictoryScreenGraphLastShown(true);
                
                graphGroup.interactable = true;
                graphGroup.blocksRaycasts = true;

                leaderboardGroup.interactable = false;
                leaderboardGroup.blocksRaycasts = false;
            })
            .Join(leaderboardGroup.DOFade(0f, 0.5f))
            .Join(leaderboardContentRect.DOAnchorPosX(100f, 0.5f))

            .Join(graphGroup.DOFade(1f, 0.5f))
            .Join(graphContentRect.DOAnchorPosX(-foldoutWidth, 0.5f))
            .SetAutoKill(false)
            .SetLink(gameObject, LinkBehaviour.KillOnDisable)
            .OnKill(() => { showGraphContentSequence = null; });
        
        // Mirror of the graph sequence: the graph slides back to -100 and fades out, while the
        // leaderboard slides right to foldoutWidth.
        showLeaderboardContentSequence = DOTween.Sequence()
            .PrependCallback(() =>
            {
                graphSidePanelIcon.text = chevronLeftIcon;
                leaderboardSidePanelIcon.text = chevronLeftIcon;
                graphPanelToggle.SetIsOnWithoutNotify(false);
                
                PlayerSettings.SetVictoryScreenGraphLastShown(false);
                PlayerSettings.SetVictoryScreenLeaderboardLastShown(true);

                graphGroup.interactable = false;
                graphGroup.blocksRaycasts = false;
                
                leaderboardGroup.interactable = true;
                leaderboardGroup.blocksRaycasts = true;
            })
            .Join(graphGroup.DOFade(0f, 0.5f))
            .Join(graphContentRect.DOAnchorPosX(-100f, 0.5f))

            .Join(leaderboardGroup.DOFade(1f, 0.5f))
            .Join(leaderboardContentRect.DOAnchorPosX(foldoutWidth, 0.5f))
            .SetAutoKill(false)
            .SetLink(gameObject, LinkBehaviour.KillOnDisable)
            .OnKill(() => { showLeaderboardContentSequence = null; });
        
        // Every visible element returns to the off-screen or transparent state InitScreen set,
        // over hideFadeTime. The side panel handles move out to ±110.
        hideSequence = DOTween.Sequence()
            .Join(titleText.DOFade(0f, hideFadeTime))
            .Join(titleRect.DOAnchorPosY(titleOffscreenPos, hideFadeTime))
            .Join(scoreGroup.DOFade(0f, hideFadeTime))
            .Join(starRewardGroup.DOFade(0f, hideFadeTime))
            .Join(textSectionGroup.DOFade(0f, hideFadeTime))
            .Join(unlockedItemsGroup.DOFade(0f,hideFadeTime))
            .Join(buttonsGroup.DOFade(0, hideFadeTime))
            .Join(buttonsRect.DOAnchorPosY(buttonsOffscreenPos, hideFadeTime))
            .Join(mapVotingGroup.DOFade(0, hideFadeTime))
            .Join(mapVotingRect.DOAnchorPosY(votingOffscreenPos, hideFadeTime))
            .Join(graphSidePanelRect.DOAnchorPosX(110f, hideFadeTime))
            .Join(leaderboardSidePanelRect.DOAnchorPosX(-110f, hideFadeTime))
            .AppendCallback(() =>
            {
                // Runs only after all hide tweens finish. It restores detail-panel content, clears
                // the time controller's Stopped flag, and finally hides the base modal.
                Ctx.Deps.ActiveDetailPanel.DefaultDisplayOfUselessDetails();
                Ctx.Deps.GameControllers.TimeController.Stopped = false;
                base.Hide();
            })
            .SetAutoKill(false)
            .SetLink(this.gameObject, LinkBehaviour.KillOnDisable)
            .OnKill(() => { hideSequence = null; });
    }
    
    /// <summary>
    /// Both arguments default to 0, which the game-over paths use. Then no star thresholds are
    /// passed, the star-time part of the timeline reduces to the bar duration, and no achievement
    /// stat is updated.
    /// </summary>
    private void CreateShowSequence(int completedWave = 0, int previousWave = 0)
    {
        // Star thresholds are waves 3, 6 and 10, matching the values passed to
        // starRewardBar.Initialize below.
        bool silver = completedWave >= 3;
        bool gold = completedWave >= 6;
        
        // Passes 10 as the bar's maximum, so the duration covers the bar moving from previousWave
        // to completedWave.
        float barChangeAnimationDuration = starRewardBar.BarAnimationDuration(previousWave, completedWave, 10);
        // Each earned star adds two single-star durations. Completing wave 7 crosses both
        // thresholds, so the time is the bar duration plus four star durations; wave 4 adds two.
        // Most later inserts are offset by this value, so they start after the stars finish.
        float starChangeAnimationDuration = barChangeAnimationDuration + (silver ? starRewardBar.SingleStarAnimationDuration * 2f : 0) + (gold ? starRewardBar.SingleStarAnimationDuration * 2f : 0);

        // Reports the star count for the completed wave: 3 at wave 10, 2 for waves 6 to 9, 1 for
        // waves 3 to 5, and nothing below 3.
        if (completedWave >= 10)
            Ctx.Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatEarnRushHourStars, IntStatVal.Of(3));
        else if (completedWave >= 6)
            Ctx.Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatEarnRushHourStars, IntStatVal.Of(2));
        else if (completedWave >= 3)
            Ctx.Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatEarnRushHourStars, IntStatVal.Of(1));
        
        // All tweens are placed at absolute times with Insert, so their order follows the offsets
        // rather than the call order.
        showSequence = DOTween.Sequence()
            .PrependCallback(() =>
            {
                // Runs when the sequence restarts, after the modal is open, so the comparison
                // text, graph and leaderboard reflect the benchmark domain at that moment.
                RefreshBenchmarkTime();

                //note: don't animate bar here. Animate when UpdateBar is called
                starRewardBar.Initialize(previousWave, completedWave, 3, 6, 10, false, lsWavesType);
            })
            .Insert(0, titleText.DOFade(1f, effectTime))
            .Insert(0, titleRect.DOAnchorPosY(titleOnscreenPos, effectTime).SetEase(Ease.OutQuart))
            .Insert(0.3f, starRewardGroup.DOFade(1f, 0.5f))
            .Insert(0.3f, starRewardBarRect.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.5f).SetEase(Ease.OutQuart))
            .InsertCallback(0.5f, () => starRewardBar.UpdateBar(completedWave))
            .Insert(starChangeAnimationDuration + 0.5f, starRewardBarRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutQuart))
            .Insert(starChangeAnimationDuration + 0.8f, scoreGroup.DOFade(1f, effectTime))
            .Insert(starChangeAnimationDuration + 1.0f, textSectionGroup.DOFade(1f, effectTime))
            .Insert(starChangeAnimationDuration + 1.5f, recordAndSubmissionGroup.DOFade(1f, effectTime))
            .InsertCallback(starChangeAnimationDuration + 1.1f, unlockedStationUI.Show)
            .Insert(starChangeAnimationDuration + 1.7f, unlockedItemsGroup.DOFade(1f, effectTime))
            .Insert(starChangeAnimationDuration + 2f, buttonsGroup.DOFade(1f, effectTime))
            .Insert(starChangeAnimationDuration + 2f, buttonsRect.DOAnchorPosY(buttonsOnscreenPos, effectTime).SetEase(Ease.OutQuart))
            .Insert(starChangeAnimationDuration + 2f, graphSidePanelRect.DOAnchorPosX(0f, effectTime).SetEase(Ease.OutQuart))
            .Insert(starChangeAnimationDuration + 2f, leaderboardSidePanelRect.DOAnchorPosX(0f, effectTime).SetEase(Ease.OutQuart))
            .Insert(starChangeAnimationDuration + 2.5f, mapVotingGroup.DOFade(1, effectTime))
            .Insert(starChangeAnimationDuration + 2.5f, mapVotingRect.DOAnchorPosY(votingOnscreenPos, effectTime).SetEase(Ease.OutQuart))
            .InsertCallback(7.5f,() =>
            {
                // auto-happens after all sequences end
                if (PlayerSettings.GetVictoryScreenGraphLastShown())
                {
                    // The callback sits at a fixed 7.5 seconds regardless of star time. If both
                    // flags were stored, the graph wins. The toggle is set silently so its change
                    // handler does not start the same sequence again.
                    graphPanelToggle.SetIsOnWithoutNotify(true);

                    showGraphContentSequence.Restart();
                }
                else if (PlayerSettings.GetVictoryScreenLeaderboardLastShown())
                {
                    leaderboardPanelToggle.SetIsOnWithoutNotify(true);

                    showLeaderboardContentSequence.Restart();
                }
            })
            .SetAutoKill(false)
            .SetLink(gameObject, LinkBehaviour.KillOnDisable)
            .OnKill(() => { showSequence = null; });
    }

    /// <summary>
    /// Puts every animated element into its pre-show state: alphas at 0, rects off screen,
    /// conditional sections and buttons inactive. Each entry point then enables only what its case
    /// needs.
    /// </summary>
    private void InitScreen()
    {
        // -1 marks the screen as not yet assigned to a wave; each Show* call overwrites it.
        modalShownForWave = -1;
        modalShownAfterGameOver = false;
        
        // A benchmark of the current game would compare the run with itself, so it is replaced
        // with the player's best game.
        if (currentBenchmarkDomain == BenchmarkDomain.CurrentGame)
            currentBenchmarkDomain = BenchmarkDomain.OwnBestGame;

        actionOnNextWaveClicked = null;
        
        Ctx.Deps.ActiveDetailPanel.HideUselessDetails();

        titleText.alpha = 0f;
        titleRect.anchoredPosition = new Vector2(0, titleOffscreenPos);
        
        // Sets the leaderboard level on the score controller, which the benchmark queries in
        // RefreshBenchmarkTime depend on.
        Ctx.Deps.GameControllers.IncreasingScore.SetLeaderboardLevel(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition);
        
        scoreGroup.alpha = 0f;

        starRewardGroup.alpha = 0f;
        // Starts tiny; the show sequence scales it to 1.2 and later settles it at 1.
        starRewardBarRect.localScale = new Vector3(0.1f, 0.1f, 1f);

        textSectionGroup.alpha = 0f;
        timeLeftText.gameObject.SetActive(false);
        percentileText.gameObject.SetActive(false);
        
        recordAndSubmissionSection.SetActive(false);
        newRecordSection.SetActive(false);
        scoreSubmissionDisabledSection.SetActive(false);
        
        unlockedItemsGroup.alpha = 0f;
        
        buttonsGroup.alpha = 0f;
        buttonsRect.anchoredPosition = new Vector2(0, buttonsOffscreenPos);
        
        // set availability of control buttons
        mainMenuButton.SetActive(false);
        restartButton.SetActive(false);
        startNextWaveButton.SetActive(false);
        loadLastSaveButton.SetActive(false);
        showSavesButton.SetActive(false);
        
        // Set silently so that syncing the checkbox with the stored setting does not call
        // MuteNarrationsChanged.
        muteNarrationsCheckbox.SetIsOnWithoutNotify(PlayerSettings.HasMutedRushNarrations());
        
        mapVotingGroup.alpha = 0f;
        mapVotingRect.anchoredPosition = new Vector2(mapVotingRect.anchoredPosition.x, votingOffscreenPos);
        // Map voting appears only for levels whose storage is Steam or ModIo.
        mapVotingRect.gameObject.SetActive(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Storage is Storage.Steam or Storage.ModIo);

        unlockedBuildItemsSection.SetActive(false);
        unlockedStationSection.SetActive(false);
        
        // Recomputes the fold-out size and position now, because Content may have changed size
        // since the last time the modal was shown.
        SetFoldoutPanelSize();
        
        graphGroup.alpha = 0f;
        // Side handles start 110 units off their edges, where the hide sequence also leaves them.
        graphSidePanelRect.anchoredPosition = new Vector2(110f, 0f);
        graphSidePanelIcon.text = chevronLeftIcon;
        graphPanelToggle.SetIsOnWithoutNotify(false);
        
        leaderboardGroup.alpha = 0f;
        leaderboardSidePanelRect.anchoredPosition = new Vector2(-110f, 0f);
        leaderboardSidePanelIcon.text = chevronRightIcon;
        leaderboardPanelToggle.SetIsOnWithoutNotify(false);
        // Reactivated on every show, because the voting callback set in Show deactivates it after
        // a vote.
        votingPanel.SetActive(true);
    }

    /// <summary>
    /// Final win after wave 10. The victory sound replaces the default open sound, and only the
    /// main-menu and restart buttons are offered.
    /// </summary>
    public void ShowWavesWin()
    {
        InitScreen();
        
        OpenSound = victorySound;
        
        // Setting 10 makes RefreshBenchmarkTime consider the new-record badge and enables the
        // leaderboard's play-with-seed buttons; it also sends the secondary action to the main
        // menu.
        modalShownForWave = 10;
        
        // previousWave stays 0, so the star bar animates the whole way from empty to full.
        CreateShowSequence(10);

        // Runs without being awaited; the percentile label appears whenever the query completes,
        // possibly after the modal is already visible.
        FetchAndShowPlayerPercentile();
        
        titleText.text = lsWonTitle.GetLocalizedString();
        descriptionText.text = StringUtils.ReplaceHighlight(lsWonDescription.GetLocalizedString());
        
        lsScoreText.FillLocalizedString(s => scoreText.text = s, Ctx.Deps.WavesScore.Score.ToString());
        mainMenuButton.SetActive(true);
        restartButton.SetActive(true);
        
        // No camera move precedes the win screen, so the coroutine only waits for the blur delay.
        StartCoroutine(ShowSequenceAfterBlur(showSequence));
    }
    
    /// <summary>
    /// Shown between waves. The caller supplies the next-wave action, the wave's play time, and any
    /// items or station the wave unlocked.
    /// </summary>
    public void ShowWavesNext(Action nextWaveButtonAction, TimeSpan wavePlayTime, int completedWave, Dictionary<IBuildingItem, int> newInventoryItems = null, Station unlockedStation = null)
    {
        InitScreen();
        
        OpenSound = defaultOpenSound;
        
        actionOnNextWaveClicked = nextWaveButtonAction;
        modalShownForWave = completedWave;
        
        // Passing completedWave - 1 as the previous value animates only the progress made in this
        // wave, for example from 3 to 4.
        CreateShowSequence(modalShownForWave, modalShownForWave - 1);
        
        titleText.text = lsPassedTitle.GetLocalizedString();
        descriptionText.text = StringUtils.ReplaceHighlight(lsPassedDescription.GetLocalizedString());
        
        lsScoreText.FillLocalizedString(s => scoreText.text = s, Ctx.Deps.WavesScore.Score.ToString());

        // Shows the play time of the finished wave in minutes and seconds.
        lsTimeLeft.FillLocalizedString(s => timeLeftText.text = StringUtils.ReplaceHighlight(s), StringUtils.TimeMMSS(wavePlayTime));
        timeLeftText.gameObject.SetActive(true);
        
        mainMenuButton.SetActive(true);
        
        // Trial runs hide all benchmark material: the comparison text and both side-panel handles.
        if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial")
        {
            benchmarkComparisonSection.SetActiveWithCheck(false);
            graphSidePanelRect.gameObject.SetActiveWithCheck(false);
            leaderboardSidePanelRect.gameObject.SetActiveWithCheck(false);
        }
        
        startNextWaveButton.SetActive(true);
        
        // Null and empty dictionaries both leave the unlocked-items section hidden.
        if (newInventoryItems != null && newInventoryItems.Count > 0)
        {
            unlockedBuildItemList.SetShownItems(newInventoryItems);
            unlockedBuildItemsSection.SetActive(true);
        }
        
        if (unlockedStation != null)
        {
            unlockedStationSection.SetActive(true);

            // Fires once after the same 4-second delay the modal waits for, so the station sign
            // updates as the modal appears.
            DOTween.Sequence()
                .InsertCallback(sequenceDelayForStationUnlockZoom, () => 
                    { 
                        unlockedStationUI.SetStation(unlockedStation);
                    } 
                )
                .Play()
                .SetLink(gameObject);
            
            // Focus on just unlocked
            var focusBounds = unlockedStation.StationSign.GetBounds();
            // Grows the station sign bounds to include each of its tracks' board nodes, so the
            // camera frames the whole station.
            unlockedStation.Tracks.Values.ForEach(track => focusBounds.Encapsulate(track.BoardNode.GetBounds()));
            // Doubling the extents doubles the box around the same center, which leaves margin
            // around the station.
            focusBounds.extents *= 2f;
            Ctx.Deps.CameraController.FocusToBounds(focusBounds, false, true, true);
            
            // Focus on next wave unlocked
            StartCoroutine(DelayedFocusOnAllUnlockedStations(5f));
            // Timeline: the camera focuses on the new station immediately, the modal opens at 4 s,
            // and at 5 s the camera moves to cover every station unlocked before the wave after
            // next.
            StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForStationUnlockZoom));
        }
        else
        {
            StartCoroutine(ShowSequenceAfterBlur(showSequence));
        }
    }
    
    /// <summary>
    /// Game over because a train timed out at its first scheduled station; the camera goes there
    /// before the modal opens.
    /// </summary>
    public void ShowWavesGameOver(bool loadSaveInsteadOfRestart, Train.Train failedTrain)
    {
        InitScreen();
        
        OpenSound = defaultOpenSound;
        
        CreateShowSequence();
        // Called after CreateShowSequence and before the texts are set; it hides the star bar and
        // comparison and chooses the buttons.
        ShowWavesGameOverInternal(loadSaveInsteadOfRestart);
        
        titleText.text = lsGameOverTitle.GetLocalizedString();
        // Fills the description with the train's reporting number, its first scheduled station's
        // localized name and the level's entry timeout in minutes. The timeout value is read with
        // .Value, so this path requires the level to define it.
        lsGameOverDescription.FillLocalizedString(s => descriptionText.text = StringUtils.ReplaceHighlight(s), failedTrain.ReportingNumber, failedTrain.FirstScheduled.Station.LocalizedName, Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value.TotalMinutes.ToString());

        lsScoreText.FillLocalizedString(s => scoreText.text = s, Ctx.Deps.WavesScore.Score.ToString());
        
        // Frames the failed train's first scheduled station and its tracks, without the extra
        // margin the unlock path adds.
        var focusBounds = failedTrain.FirstScheduled.Station.StationSign.GetBounds();
        failedTrain.FirstScheduled.Station.Tracks.Values.ForEach(track => focusBounds.Encapsulate(track.BoardNode.GetBounds()));
        Ctx.Deps.CameraController.FocusToBounds(focusBounds, false, true, true);
        
        // Opens after sequenceDelayForCameraZoom, giving the camera time to move.
        StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForCameraZoom));
    }
    
    /// <summary>
    /// Game over caused by a crash. The collided-with name is used only for collisions; a
    /// derailment description takes just the first train.
    /// </summary>
    public void ShowTrainCrashSequence(GameController.ECrashType crashType, bool loadSaveInsteadOfRestart, string train1, string collidedWith = null)
    {
        InitScreen();
        
        OpenSound = defaultOpenSound;
        
        CreateShowSequence();
        ShowWavesGameOverInternal(loadSaveInsteadOfRestart);
        
        titleText.text = lsGameOverTrainCollisionTitle.GetLocalizedString();
        // Any crash type other than Collision or Derailment leaves the description text as it was.
        if (crashType == GameController.ECrashType.Collision)
            lsGameOverTrainCollisionDescription.FillLocalizedString(s => descriptionText.text = StringUtils.ReplaceHighlight(s), train1, collidedWith);
        else if (crashType == GameController.ECrashType.Derailment)
            lsGameOverTrainWentOffTrackDescription.FillLocalizedString(s => descriptionText.text = StringUtils.ReplaceHighlight(s), train1);
        
        lsScoreText.FillLocalizedString(s => scoreText.text = s, Ctx.Deps.WavesScore.Score.ToString());
        
        // The camera follows the first train, looked up again by reporting number.
        Ctx.Deps.CameraController.FocusCameraToTrain(Ctx.Deps.TrainRepository.GetTrainByReportingNumber(train1));
        
        StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForCameraZoom));
    }

    /// <summary>
    /// Shared setup for both game-over paths. It records the game-over state and current wave and
    /// sets up the restart or load-save buttons.
    /// </summary>
    private void ShowWavesGameOverInternal(bool loadSaveInsteadOfRestart)
    {
        modalShownAfterGameOver = true;
        // Uses the running script's ordinal, so the graph highlight and leaderboard refer to the
        // wave being played when the game ended.
        modalShownForWave = WavesLevel.CurrentScript.WaveOrdinal;
        
        // gameover label replaces section
        starRewardBar.gameObject.SetActive(false);
        // The game-over title and description take the place of the star bar and the comparison
        // text.
        benchmarkComparisonSection.SetActiveWithCheck(false);
        
        if (Ctx.Deps.LevelController.StartSettings.ContinuationFlag != "RushHourTrial")
            SetBenchmarkReference(BenchmarkDomain.Global);
        else
        {
            // In trial runs the side panels are hidden. Otherwise the benchmark is forced to
            // Global before the show sequence refreshes it.
            graphSidePanelRect.gameObject.SetActiveWithCheck(false);
            leaderboardSidePanelRect.gameObject.SetActiveWithCheck(false);
        }
        
        // The load-last-save and show-saves buttons replace restart when the caller asks for
        // loading a save.
        if (loadSaveInsteadOfRestart)
        {
            loadLastSaveButton.SetActive(true);
            showSavesButton.SetActive(true);
        }
        else
            restartButton.SetActive(true);
        
        mainMenuButton.SetActive(true);
    }
    
    /// <summary>
    /// Re-enables the secondary action that triggers OnSecondaryAction, and prepares map voting for
    /// the current level. A finished vote hides the voting panel.
    /// </summary>
    public override void Show()
    {
        base.Show();
        
        Ctx.Deps.InputActions.GameControls.SecondaryAction.Enable();
        
        mapVoting.SetupMapForVoting(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, () => { votingPanel.SetActive(false); });
    }

    /// <summary>
    /// Hiding is ignored while a hide is already running. An unfinished show sequence is jumped to
    /// its end first, so hide tweens start from the fully shown layout.
    /// </summary>
    public override void Hide()
    {
        if (hideSequence.IsPlaying())
            return;

        if (showSequence.IsPlaying())
            showSequence.Complete();
        
        // The unlocked station sign has its own show and hide, outside the sequences.
        unlockedStationUI.Hide();

        // Open fold-outs are closed in parallel with the modal hide, using a freshly built hide
        // sequence.
        if (leaderboardPanelToggle.IsOn || graphPanelToggle.IsOn)
        {
            CreateHideSequence();
            hideFoldoutPanelsSequence.Restart();
        }
        
        // Its last callback performs the real base.Hide.
        hideSequence.Restart();
    }

    private void OnDestroy()
    {
        Ctx.Deps.EventManager.SettingsChanged -= SetFoldoutPanelSize;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.performed -= OnSecondaryAction;
    }

    /// <summary>
    /// Picks the first active button in a fixed priority order: main menu, restart, next wave, load
    /// last save, show saves. It must run after the entry point has activated its buttons.
    /// </summary>
    private void SetFirstSelected()
    {
        if (mainMenuButton.activeSelf)
            FirstSelected = mainMenuButton.GetComponent<NavigationUI>();
        else if (restartButton.activeSelf)
            FirstSelected = restartButton.GetComponent<NavigationUI>();
        else if (startNextWaveButton.activeSelf)
            FirstSelected = startNextWaveButton.GetComponent<NavigationUI>();
        else if (loadLastSaveButton.activeSelf)
            FirstSelected = loadLastSaveButton.GetComponent<NavigationUI>();
        else if (showSavesButton.activeSelf)
            FirstSelected = showSavesButton.GetComponent<NavigationUI>();
    }

    /// <summary>
    /// Shared opening path: an optional wait for camera motion, first-selection setup, opening the
    /// modal, then a wait for the blur before the timeline starts.
    /// </summary>
    private IEnumerator ShowSequenceAfterBlur(Sequence delayedSequence, float optionalExtraDelay = 0f)
    {
        yield return new WaitForSeconds(optionalExtraDelay);
        
        // Chosen before Show so the base modal has the right button to navigate to when it opens.
        SetFirstSelected();
        
        Show();
        yield return new WaitForSeconds(sequenceDelayForBlur);

        // Restarting rewinds the sequence, which also reruns its prepended callback and therefore
        // RefreshBenchmarkTime.
        delayedSequence.Restart();

        // Refreshes the score string's localization, which the entry point filled earlier.
        lsScoreText.RefreshString();
    }
    
    /// <summary>
    /// Collects the tracks of stations unlocked before wave modalShownForWave + 2 and frames them
    /// all. After wave 4 this covers stations unlocked before wave 6, meaning those available in
    /// the next wave.
    /// </summary>
    private IEnumerator DelayedFocusOnAllUnlockedStations(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        var focus = new List<Node>();
        // SelectMany flattens each station's track dictionary values into one list of nodes for
        // the camera.
        WavesLevel.CurrentScript.UnlockedBeforeWave(modalShownForWave + 2).SelectMany(unlockedStation => unlockedStation.Tracks.Values)
            .ForEach(track => focus.Add(track));
        Ctx.Deps.CameraController.FocusCameraToObjects(focus);
    }

    /// <summary>
    /// Declared async void, so the caller continues immediately and any exception stays inside this
    /// method.
    /// </summary>
    private async void FetchAndShowPlayerPercentile()
    {
        var percentile = await Ctx.Deps.GameControllers.IncreasingScore.GetPlayerCurrentScorePercentile(Ctx.Deps.WavesScore.Score);
        // A null, empty or "0%" result keeps the percentile label hidden, as InitScreen left it.
        if (percentile != null && percentile != string.Empty && percentile != "0%")
        {
            lsPercentileText.FillLocalizedString(s => percentileText.text = StringUtils.ReplaceHighlight(s), percentile);
            percentileText.gameObject.SetActive(true);
        }
    }
    
    /// <summary>
    /// Rebuilds everything that depends on the benchmark domain. The benchmark buttons pass false,
    /// which keeps the leaderboard's level, wave and seed-button setup while the comparison text
    /// and graph are redrawn.
    /// </summary>
    private void RefreshBenchmarkTime(bool reconfigureLeaderboard = true)
    {
        // The submission-disabled notice follows the player setting on every refresh.
        scoreSubmissionDisabledSection.SetActive(!PlayerSettings.GetLeaderboardSubmissionEnabled());
        
        // Both panels have their own set of three domain toggles. Each is set silently from the
        // stored domain, so exactly one per set is on for the three listed domains.
        graphBenchmarkGlobalToggle.SetIsOnWithoutNotify(currentBenchmarkDomain == BenchmarkDomain.Global);
        graphBenchmarkFriendsToggle.SetIsOnWithoutNotify(currentBenchmarkDomain == BenchmarkDomain.Friends);
        graphBenchmarkPersonalToggle.SetIsOnWithoutNotify(currentBenchmarkDomain == BenchmarkDomain.OwnBestGame);
        
        leaderboardBenchmarkGlobalToggle.SetIsOnWithoutNotify(currentBenchmarkDomain == BenchmarkDomain.Global);
        leaderboardBenchmarkFriendsToggle.SetIsOnWithoutNotify(currentBenchmarkDomain == BenchmarkDomain.Friends);
        leaderboardBenchmarkPersonalToggle.SetIsOnWithoutNotify(currentBenchmarkDomain == BenchmarkDomain.OwnBestGame);
        
        // Label for the comparison series in the graph legend.
        var domainLabel = Ctx.Deps.GameControllers.IncreasingScore.GetBenchmarkLabel(currentBenchmarkDomain);
        
        // The comparison text is not rebuilt after game over, where its section is hidden.
        if (!modalShownAfterGameOver)
        {
            // For the personal domain the holder is always the player. For other domains, a
            // missing holder falls back to the player's Steam name.
            var benchmarkScoreHolder = currentBenchmarkDomain != BenchmarkDomain.OwnBestGame ? Ctx.Deps.GameControllers.IncreasingScore.GetBenchmarkScoreHolder(currentBenchmarkDomain) ?? SteamClient.Name : SteamClient.Name;
            var benchmarkHolderLabel = benchmarkScoreHolder != SteamClient.Name ? benchmarkScoreHolder : lsYourBestGame.GetLocalizedString();
            // The global benchmark without an override is labeled as the median rather than with a
            // holder name.
            if (currentBenchmarkDomain == BenchmarkDomain.Global && !Ctx.Deps.GameControllers.IncreasingScore.IsBenchmarkOverriden(currentBenchmarkDomain))
                benchmarkHolderLabel = lsMedian.GetLocalizedString();
            // The wave number is set as an argument before the string is localized, so it appears
            // in the "on wave" label.
            lsOnWaveNumber.Arguments = new object[] { modalShownForWave };
            var currentWaveLabel = lsOnWaveNumber.GetLocalizedString();

            // Returns null when the chosen domain has no time for this wave, which selects the "no
            // record found" text.
            var benchmarkDuration = Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(currentBenchmarkDomain, modalShownForWave);
            // The current game's time for the wave is read with .Value, so it must already be
            // recorded; otherwise this throws.
            var currentDuration = Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(BenchmarkDomain.CurrentGame, modalShownForWave)!.Value;
            // Each duration drops its millisecond component before subtracting, so the comparison
            // works in whole seconds. With 1:05.700 against 1:05.200 both become 1:05, the
            // difference is zero, and the "equal" text is shown. A positive result means the
            // current wave was slower.
            var cumulativeDifference = benchmarkDuration == null 
                ? -currentDuration
                : (currentDuration - TimeSpan.FromMilliseconds(currentDuration.Milliseconds)).Subtract(benchmarkDuration.Value - TimeSpan.FromMilliseconds(benchmarkDuration.Value.Milliseconds));

            if (benchmarkDuration == null)
            {
                benchmarkTimeComparisonText.text = lsNoRecordFound.GetLocalizedString();
            }
            else
            {
                // Holder label, the benchmark time in minutes and seconds, then the wave label.
                // This part closes all three result texts.
                var firstPartOfString = $"[{benchmarkHolderLabel}] ({StringUtils.TimeMMSS(benchmarkDuration.Value)}) {currentWaveLabel}";
                
                // Current wave is slower
                if (cumulativeDifference > TimeSpan.Zero)
                {
                    // The slower text shows the positive difference in the critical color,
                    // followed by the slower-than phrase.
                    var descriptionString = $"<color=#{ColorUtility.ToHtmlStringRGB(Ctx.Deps.Colors.ContentCriticalColor)}>{StringUtils.TimeMMSS(cumulativeDifference)}</color> {lsSlowerThan.GetLocalizedString()} {firstPartOfString}";
                    benchmarkTimeComparisonText.text = StringUtils.ReplaceHighlight(descriptionString);
                }
                // Equal
                else if (cumulativeDifference == TimeSpan.Zero)
                {
                    var descriptionString = $"{lsEqualTo.GetLocalizedString()} {firstPartOfString}";
                    benchmarkTimeComparisonText.text = StringUtils.ReplaceHighlight(descriptionString);
                }
                // Current wave is faster
                else
                {
                    // A negative difference is negated so the faster text shows a positive time in
                    // the positive color.
                    var descriptionString = $"<color=#{ColorUtility.ToHtmlStringRGB(Ctx.Deps.Colors.ContentPositiveColor)}>{StringUtils.TimeMMSS(cumulativeDifference.Negate())}</color> {lsFasterThan.GetLocalizedString()} {firstPartOfString}";
                    benchmarkTimeComparisonText.text = StringUtils.ReplaceHighlight(descriptionString);
                }
            }
        }

        // The new-record badge can appear only on the final win or after game over, only with
        // leaderboard submission enabled, and only if the score controller reports a record in the
        // current domain.
        if ((modalShownForWave == 10 || modalShownAfterGameOver) && PlayerSettings.GetLeaderboardSubmissionEnabled() && Ctx.Deps.GameControllers.IncreasingScore.RecordCreated(currentBenchmarkDomain))
        {
            string newRecordDomainText = currentBenchmarkDomain switch
            {
                BenchmarkDomain.OwnBestGame => lsBenchmarkPersonal.GetLocalizedString(),
                BenchmarkDomain.Friends => lsBenchmarkFriends.GetLocalizedString(),
                BenchmarkDomain.Global => lsWorldRecord.GetLocalizedString(),
                _ => string.Empty
            };
            
            lsNewRecord.FillLocalizedString(s => newRecordText.text = StringUtils.ReplaceHighlight(s), newRecordDomainText);
            newRecordSection.SetActive(true);
        }
        else
            newRecordSection.SetActive(false);
            
        // The wrapper section is shown when at least one of its two children is active.
        recordAndSubmissionSection.SetActive(newRecordSection.activeSelf || scoreSubmissionDisabledSection.activeSelf);
        
        var currentGameWaveTimes = new List<Tuple<int,TimeSpan>>();
        var comparisonWaveTimes = new List<Tuple<int,TimeSpan>>();
        // Builds two ten-point series for waves 1 to 10. Waves with no recorded time become zero,
        // so both series always have the same x values.
        for (int i = 1; i <= 10; i++)
        {
            currentGameWaveTimes.Add(new Tuple<int, TimeSpan>(i, Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(BenchmarkDomain.CurrentGame, i) ?? TimeSpan.Zero));
            comparisonWaveTimes.Add(new Tuple<int, TimeSpan>(i, Ctx.Deps.WavesScore.GetBenchmarkWaveDuration(currentBenchmarkDomain, i) ?? TimeSpan.Zero));
        }

        // The dictionary's key order gives the series order: the current game first in the
        // secondary color, then the benchmark in orange.
        var dataset = new Dictionary<DatasetMetaData, List<Tuple<int,TimeSpan>>>
        {
            { new DatasetMetaData(lsCurrentTime.GetLocalizedString(), Ctx.Deps.Colors.UiSecondaryColor), currentGameWaveTimes },
            { new DatasetMetaData(domainLabel, Ctx.Deps.Colors.UiOrange), comparisonWaveTimes }
        };

        // Drawing is deferred to a coroutine, so the graph is updated two frames after this
        // refresh.
        StartCoroutine(DrawGraphAsync(dataset));
        
        // Points the leaderboard at the level, its storage discriminator and contest
        // participation. ShownWave -1 and the seed-button flag are reset together with it.
        if (reconfigureLeaderboard)
        {
            leaderboardList.SetLevel(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, Ctx.Deps.StorageController.LevelDiscriminator(Ctx.Deps.LevelController.StartSettings), Ctx.Deps.LevelController.StartSettings.ContestParticipation);
            leaderboardList.ShownWave = -1;
            // Seed buttons are offered only when the whole run of ten waves was finished.
            leaderboardList.ShowPlayWithSeedButtons = modalShownForWave == 10;
        }
        
        // The reset-override button only applies to the global domain and appears only while an
        // override is set.
        resetBenchmarkOverrideButton.SetActiveWithCheck(currentBenchmarkDomain == BenchmarkDomain.Global && Ctx.Deps.GameControllers.IncreasingScore.IsBenchmarkOverriden(currentBenchmarkDomain));
    }

    #region Benchmark widget
    
    /// <summary>
    /// The three domain buttons each store their domain and refresh without reconfiguring the
    /// leaderboard.
    /// </summary>
    public void SetWorldBenchmark()
    {
        SetBenchmarkReference(BenchmarkDomain.Global);
        RefreshBenchmarkTime(false);
    }

    public void SetFriendsBenchmark()
    {
        SetBenchmarkReference(BenchmarkDomain.Friends);
        RefreshBenchmarkTime(false);
    }
    
    public void SetPersonalBenchmark()
    {
        SetBenchmarkReference(BenchmarkDomain.OwnBestGame);
        RefreshBenchmarkTime(false);
    }

    /// <summary>
    /// Writes through the property to the score controller; the caller must refresh the screen
    /// afterwards.
    /// </summary>
    private void SetBenchmarkReference(BenchmarkDomain newBenchmarkDomainReference)
    {
        currentBenchmarkDomain = newBenchmarkDomainReference;
    }

    /// <summary>
    /// The override is stored for the domain that is current at click time, so the same entry may
    /// later be used again for that domain.
    /// </summary>
    public void SetBenchmarkOverride(ISteamController.RushHourLeaderboardEntry leaderboardEntry)
    {
        Ctx.Deps.GameControllers.IncreasingScore.SetBenchmarkOverride(currentBenchmarkDomain, leaderboardEntry);
        RefreshBenchmarkTime(false);
    }
    
    /// <summary>
    /// Clears the current domain's override, after which the global label reverts to the median.
    /// </summary>
    public void ResetBenchmarkOverride()
    {
        Ctx.Deps.GameControllers.IncreasingScore.ResetBenchmarkOverride(currentBenchmarkDomain);
        RefreshBenchmarkTime(false);
    }
    
    /// <summary>
    /// Waits two frames, then draws both series on a 0 to 10 wave axis with a default range of zero
    /// to one minute. Y labels are formatted as MM:SS using the minutes and seconds components
    /// only.
    /// </summary>
    private IEnumerator DrawGraphAsync(Dictionary<DatasetMetaData, List<Tuple<int,TimeSpan>>> dataset)
    {
        yield return null;
        yield return null;

        waveBenchmarksGraph.ShowGraph(dataset, GraphIntTimeSpan.GraphVisualType.horizontalLineGraph,
            defaultXMinimum: 0, defaultXMaximum: 10, defaultYMinimum: TimeSpan.Zero, defaultYMaximum: TimeSpan.FromMinutes(1),
            (x) => $"{x}", (y) => $"{y.Minutes:D2}:{y.Seconds:D2}",
            lsBenchmarkGraphXDescription.GetLocalizedString(), lsBenchmarkGraphYDescription.GetLocalizedString(),
            null);
        
        // Data points are zero-based while waves start at 1, so wave 3 highlights index 2.
        waveBenchmarksGraph.HighlightDataPoint(modalShownForWave - 1);
    }
    
    #endregion Benchmark widget
    
    #region Graph and Leaderboard panel
    
    /// <summary>
    /// Change handler of the graph toggle. While the main menu is shown, no animation runs and the
    /// toggle's value is inverted silently. Otherwise the toggle's new state picks between opening
    /// the graph and closing both panels.
    /// </summary>
    public void ToggleGraphPanel()
    {
        // since its hidden on the main menu, use ui behaviour instead
        if (Ctx.Deps.MenuController.MainMenuShown)
            graphPanelToggle.SetIsOnWithoutNotify(!graphPanelToggle.IsOn);
        else
        {
            // If on, restart the sequence
            if (graphPanelToggle.IsOn)
                showGraphContentSequence.Restart();
            // Else, create hide sequence and restart
            else
            {
                // Closing clears only the graph's remembered flag; the leaderboard flag was
                // already cleared when the graph opened.
                CreateHideSequence();
                hideFoldoutPanelsSequence.Restart();
                
                PlayerSettings.SetVictoryScreenGraphLastShown(false);
            }
        }
    }
    
    /// <summary>
    /// Flipping IsOn through the property, unlike SetIsOnWithoutNotify, is meant to trigger the
    /// toggle's change handler.
    /// </summary>
    public void ToggleGraphPanelFromIcon() => graphPanelToggle.IsOn = !graphPanelToggle.IsOn;
    
    /// <summary>
    /// Leaderboard counterpart of ToggleGraphPanel, with the same main-menu behavior and the same
    /// exclusive open and close sequences.
    /// </summary>
    public void ToggleLeaderboardPanel()
    {
        // since its hidden on the main menu, use ui behaviour instead
        if (Ctx.Deps.MenuController.MainMenuShown)
            leaderboardPanelToggle.SetIsOnWithoutNotify(!leaderboardPanelToggle.IsOn);
        else
        {
            // If on, restart the sequence
            if (leaderboardPanelToggle.IsOn)
                showLeaderboardContentSequence.Restart();
            // Else, create hide sequence and restart
            else
            {
                CreateHideSequence();
                hideFoldoutPanelsSequence.Restart();
                
                PlayerSettings.SetVictoryScreenLeaderboardLastShown(false);
            }
        }
    }
    
    /// <summary>
    /// Same icon shortcut as for the graph, acting on the leaderboard toggle.
    /// </summary>
    public void ToggleLeaderboardPanelFromIcon() => leaderboardPanelToggle.IsOn = !leaderboardPanelToggle.IsOn;
    
    /// <summary>
    /// Resizes both fold-outs to the current foldoutWidth and snaps each to its open or closed X,
    /// without animation. Open is -foldoutWidth for the graph and +foldoutWidth for the
    /// leaderboard; closed is ∓100.
    /// </summary>
    private void SetFoldoutPanelSize()
    {
        graphContentRect.sizeDelta = new Vector2(foldoutWidth, graphContentRect.sizeDelta.y);
        graphContentRect.anchoredPosition = new Vector2(graphPanelToggle.IsOn ? -foldoutWidth : -100, 0);
        
        leaderboardContentRect.sizeDelta = new Vector2(foldoutWidth, leaderboardContentRect.sizeDelta.y);
        leaderboardContentRect.anchoredPosition = new Vector2(leaderboardPanelToggle.IsOn ? foldoutWidth : 100, 0);
    }
    
    #endregion Graph and Leaderboard panel

    #region Button actions

    /// <summary>
    /// After game over or the final win, the secondary input goes to the main menu. Otherwise it
    /// acts like the next-wave button.
    /// </summary>
    private void OnSecondaryAction(InputAction.CallbackContext callbackContext)
    {
        if (modalShownAfterGameOver || modalShownForWave == 10)
            MainMenuClicked();
        else
            NextWaveClicked();
    }
    
    /// <summary>
    /// Only opens the main menu; any further handling is left to the menu controller.
    /// </summary>
    public void MainMenuClicked()
    {
        Ctx.Deps.MenuController.ShowMainMenu();
    }
    
    /// <summary>
    /// Restarts through the game controller and then restores detail-panel content, which
    /// InitScreen had hidden.
    /// </summary>
    public void RestartClicked()
    {
        Ctx.Deps.GameController.RestartLevel();
        Ctx.Deps.ActiveDetailPanel.DefaultDisplayOfUselessDetails();
    }
    /// <summary>
    /// Ignored while hiding, so repeated clicks or key presses cannot run the next-wave action
    /// twice. The action is invoked before the modal starts hiding.
    /// </summary>
    public void NextWaveClicked()
    {
        if (hideSequence.IsPlaying())
            return;

        actionOnNextWaveClicked();
        
        Hide();
    }
    /// <summary>
    /// Load-last-save button handler; it is only reachable after a game over that chose saves
    /// instead of restart.
    /// </summary>
    public void LoadLastSaveClicked()
    {
        Ctx.Deps.GameController.LoadLastSave();
    }
    
    /// <summary>
    /// The main menu is opened first, then its game menu shows the save list for the current level
    /// and start settings.
    /// </summary>
    public void ShowSavesClicked()
    {
        Ctx.Deps.MenuController.ShowMainMenu();
        Ctx.Deps.MenuController.GameMenu.ShowSaves(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, Ctx.Deps.LevelController.StartSettings);
    }

    /// <summary>
    /// Stores the checkbox state as the narration mute setting that InitScreen reads the next time
    /// the modal opens.
    /// </summary>
    public void MuteNarrationsChanged()
    {
        PlayerSettings.SetMuteRushNarrations(muteNarrationsCheckbox.IsOn);
    }

    #endregion
}
}
