/*
 * Keeps the HUD score bar in step with the current level on every UI update. The level's scoring
 * model decides which sub-panels are visible, and their numbers come from the currency wallet, the
 * increasing score, the waves score and the timetable. The panel is shown only in Play mode. When
 * a level starts, Economy levels route the score tooltip to a cycle report that is instantiated
 * once and reused, and each cycle report event refreshes the score from the wallet's history;
 * other models use the timetable tooltip. A flag lets repeated hide requests skip work.
 */
using System.Linq;
using DG.Tweening;
using Game.Achievements;
using Game.Level;
using Game.Level.Waves;
using Game.Score;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Hud.Score
{
/// <summary>
/// Represents the score panel.
/// Displays the various score elements: score, money amount, research points, ... Each one has a specific panel.
/// </summary>
public class ScorePanel : Controller.AbstractUiView
{
    [Header("Scene references")] 
    [SerializeField] private CryptoCurrencyWallet currencyWallet;
    [SerializeField] private IncreasingScore increasingScore;

    [Header("Panels")] 
    [SerializeField] private GameObject scorePanel;
    [SerializeField] private UIElements.ObjectButton scorePanelButton;
    [SerializeField] private GameObject moneyPanel;
    [SerializeField] private GameObject pointsGreenPanel;
    [SerializeField] private GameObject pointsRedPanel;
    [SerializeField] private GameObject pointsBluePanel;
    [SerializeField] private GameObject trainsToDispatchPanel;
    [SerializeField] private GameObject wavesCounterPanel;
    [SerializeField] private GameObject happinessPanel;

    [Header("Panel amounts")] 
    [SerializeField] private TMPro.TextMeshProUGUI scoreAmount;
    [SerializeField] private TMPro.TextMeshProUGUI moneyAmount;
    [SerializeField] private ExperiencePointsScore pointsGreenAmount;
    [SerializeField] private ExperiencePointsScore pointsRedAmount;
    [SerializeField] private ExperiencePointsScore pointsBlueAmount;
    [SerializeField] private TrainWithNumber trainsToDispatchAmount;
    [SerializeField] private TrainWithNumber wavesCounterAmount;

    [Space] 
    [SerializeField] private Tooltip cycleReportTooltip;
    [SerializeField] private Tooltip timetableScoreTooltip;
    [SerializeField] private GameObject unseenCycleReportBadge;
    [SerializeField] private CycleReport cycleReportPrefab;
    
    [Header("Uncategorised")]

    [SerializeField] private RectTransform scoreIcon;

    /// <summary>
    /// True only when the last started level uses the Economy model; it picks the tooltip and gates
    /// RefreshCycleScore.
    /// </summary>
    private bool computeCycleScore;

    protected override void Awake()
    {
        base.Awake();

        // The mode subscription lives from Awake to OnDestroy. The cycle report and level start
        // subscriptions exist only while the component is enabled.
        Deps.EventManager.GameModeChanged += OnGameModeChanged;
        
        trainsToDispatchAmount.SetNumber(0, true);
    }

    private void OnDestroy()
    {
        Deps.EventManager.GameModeChanged -= OnGameModeChanged;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Deps.EventManager.CycleReportReady += CycleReportReady;
        
        Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, LevelStarted);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Deps.EventManager.CycleReportReady -= CycleReportReady;
        
        Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, LevelStarted);
    }

    protected override void OnUiUpdate()
    {
        // Nothing is updated while the panel is hidden.
        if (!IsShown())
        {
            return;
        }

        // Before the game is loaded, or when there is no level, all sub-panels are hidden.
        if (!Deps.GameController.Loaded || Deps.LevelController.CurrentLevel == null)
        {
            HideContent();
            return;
        }

        switch (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel)
        {
            // Score model: only the trains-to-dispatch counter is shown, fed from the timetable.
            case ScoringModel.Score:
                pointsGreenPanel.SetActiveWithCheck(false);
                pointsRedPanel.SetActiveWithCheck(false);
                pointsBluePanel.SetActiveWithCheck(false);
                trainsToDispatchPanel.SetActiveWithCheck(true);
                wavesCounterPanel.SetActiveWithCheck(false);
                happinessPanel.SetActiveWithCheck(false);
                unseenCycleReportBadge.SetActiveWithCheck(false);
                trainsToDispatchAmount.SetNumber(Deps.Timetable.TrainsToDispatchCount());
                break;
            // Economy: green and red research points, plus happiness only when it is enabled in
            // the start settings.
            case ScoringModel.Economy:
                pointsGreenPanel.SetActiveWithCheck(true);
                pointsRedPanel.SetActiveWithCheck(true);
                pointsBluePanel.SetActiveWithCheck(false);
                trainsToDispatchPanel.SetActiveWithCheck(false);
                wavesCounterPanel.SetActiveWithCheck(false);
                happinessPanel.SetActiveWithCheck(Deps.LevelController.StartSettings.HappyPassengersEnabled);
                pointsGreenAmount.SetNumber(currencyWallet.ResearchPointsPrimary);
                pointsRedAmount.SetNumber(currencyWallet.ResearchPointsSecondary);
                pointsBlueAmount.SetNumber(currencyWallet.ResearchPointsTertiary);
                break;
            case ScoringModel.RushHour:
                // Rush Hour panels change only while a waves script exists; otherwise they keep
                // their previous state.
                if (WavesLevel.CurrentScript != null)
                {
                    pointsGreenPanel.SetActiveWithCheck(false);
                    pointsRedPanel.SetActiveWithCheck(false);
                    pointsBluePanel.SetActiveWithCheck(false);
                    trainsToDispatchPanel.SetActiveWithCheck(false);
                    wavesCounterPanel.SetActiveWithCheck(true);
                    happinessPanel.SetActiveWithCheck(false);
                    unseenCycleReportBadge.SetActiveWithCheck(false);
                    // Shows the current wave ordinal over a fixed 10, for example 3/10.
                    wavesCounterAmount.SetText($"{WavesLevel.CurrentScript.WaveOrdinal}/{10}");
                }

                break;
            // None hides everything and returns before allHidden is reset.
            case ScoringModel.None:
                HideContent();
                return;
        }

        // Any model that reaches this point clears the flag, so the next HideContent call runs in
        // full.
        allHidden = false;
        // The highlight color marks runs with cheats, infinite money, or all tiers or upgrades
        // unlocked.
        scoreAmount.color = currencyWallet.HasCheated || Deps.LevelController.StartSettings.InfiniteMoney ||
                            Deps.LevelController.StartSettings.AllTiersUnlocked || Deps.LevelController.StartSettings.AllUpgradesUnlocked
            ? Deps.Colors.SurfaceHighlightColor
            : Deps.Colors.ContentDefaultColor;

        // The score panel appears for Economy levels or when either score source is enabled.
        scorePanel.SetActive(Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy || increasingScore.ScoringEnabled || Deps.WavesScore.ScoringEnabled);

        // Comparing the formatted text avoids replaying the punch animation on every update.
        if (increasingScore.ScoringEnabled && scoreAmount.text != StringUtils.Score(increasingScore.Score))
        {
            UpdateScore(increasingScore.Score);
        }

        if (Deps.WavesScore.ScoringEnabled)
        {
            // While the waves score animates, the animated value is shown instead of the final
            // one.
            var score = StringUtils.Score(Deps.WavesScore.AnimationInProgress ? Deps.WavesScore.AnimatedScore : Deps.WavesScore.Score);

            // The text and the punch animation are updated only when the text changes.
            if (scoreAmount.text != score)
            {
                scoreAmount.text = score;

                // Completing any running tween and resetting the scale keeps repeated punches from
                // adding up. The punch is 20% of the scale, over 0.1 seconds with 2 vibrations and
                // no elasticity.
                scoreIcon.DOComplete();
                scoreIcon.localScale = Vector3.one;
                scoreIcon.DOPunchScale(scoreIcon.localScale * 0.2f, 0.1f, 2, 0f).Play();
            }
        }

        // The money panel follows whether the wallet's economy is enabled.
        if (currencyWallet.EconomyEnabled)
        {
            moneyPanel.SetActiveWithCheck(true);
            moneyAmount.text = StringUtils.Money(currencyWallet.MoneyAmount);
            return;
        }

        moneyPanel.SetActiveWithCheck(false);
    }

    /// <summary>
    /// Punches the icon from its current scale after finishing any earlier tween.
    /// </summary>
    private void UpdateScore(long score)
    {
        scoreAmount.text = StringUtils.Score(score);
        
        scoreIcon.DOComplete();
        scoreIcon.DOPunchScale(scoreIcon.localScale * 0.2f, 0.1f, 2, 0f).Play();
    }

    /// <summary>
    /// Set by HideContent and cleared in OnUiUpdate, so hiding on every update costs a single
    /// check.
    /// </summary>
    private bool allHidden;

    private void HideContent()
    {
        if (allHidden)
        {
            return;
        }

        scorePanel.SetActiveWithCheck(false);
        moneyPanel.SetActiveWithCheck(false);
        pointsGreenPanel.SetActiveWithCheck(false);
        pointsRedPanel.SetActiveWithCheck(false);
        pointsBluePanel.SetActiveWithCheck(false);
        trainsToDispatchPanel.SetActiveWithCheck(false);
        wavesCounterPanel.SetActiveWithCheck(false);
        happinessPanel.SetActiveWithCheck(false);

        allHidden = true;
    }

    private void OnGameModeChanged()
    {
        // The panel is shown only in Play mode; every other mode hides it.
        if (Deps.CurrentMode == Game.Context.GameMode.Play)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    private void CycleReportReady()
    {
        RefreshCycleScore();
    }

    private void LevelStarted(object[] args)
    {
        // The level arrives as the first event argument.
        var level = (Level.Level)args[0];
        computeCycleScore = level.LevelDefinition.ScoringModel == ScoringModel.Economy;
        // Exactly one of the two tooltips is enabled: the cycle report for Economy, the timetable
        // one otherwise.
        timetableScoreTooltip.enabled = !computeCycleScore;
        cycleReportTooltip.enabled = computeCycleScore;
        if (computeCycleScore)
        {
            // RefreshCycleScore may turn the badge on from existing history; it is then hidden, so
            // a new level starts with no unseen report.
            cycleReportTooltip.ContentProvider = ShowCycleReport;
            RefreshCycleScore();
            unseenCycleReportBadge.SetActive(false);
        }
        else
        {
            cycleReportTooltip.ContentProvider = null;
        }
        
        // The score button is disabled on Economy levels and clickable otherwise. This check reads
        // the level controller's current level rather than the event argument.
        scorePanelButton.ButtonState = Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy
            ? UIElements.CustomButtonState.Disabled : UIElements.CustomButtonState.Default;
    }

    private void RefreshCycleScore()
    {
        // Only Economy levels, as recorded in computeCycleScore, get past this check.
        if (!computeCycleScore)
        {
            return;
        }

        // The badge shows when at least one cycle balance exists.
        unseenCycleReportBadge.SetActive(currencyWallet.CycleBalancesHistory.Count > 0);

        var lastBalance = currencyWallet.CycleBalancesHistory.LastOrDefault();
        if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score)
        {
            UpdateScore(currencyWallet.MoneyAmount);
        }
        else if (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy)
        {
            // Before the first cycle ends the score is zero: UpdateScore plays the punch, and the
            // text is then set to a plain 0.
            if (lastBalance == null)
            {
                UpdateScore(0);
                scoreAmount.text = "0";
                return;
            }

            // Otherwise the text shows the wallet's highest reached score in money format, and the
            // achievement stat is updated with that value.
            scoreAmount.text = StringUtils.Money(currencyWallet.ScoreReachedMax);
            Deps.AchievementController.UpdateStat(AchievementController.StatIdentifier.StatReachEndlessScoreNew, IntStatVal.Of(currencyWallet.ScoreReachedMax));
        }
    }

    private GameObject ShowCycleReport()
    {
        // Opening the report counts as seeing it, so the badge is hidden. The prefab is
        // instantiated on first use, and the same instance is returned after that.
        unseenCycleReportBadge.SetActive(false);
        if (instantiatedCycleReport == null)
        {
            instantiatedCycleReport = Instantiate(cycleReportPrefab);
        }

        return instantiatedCycleReport.gameObject;
    }

    private CycleReport instantiatedCycleReport;
    
    public void ScoreClicked()
    {
        // Opens the endless victory screen as a custom dialog; nothing is shown if creation
        // returns null.
        var msg = ModalDialogUiController.CreateCustom<VictoryScreenEndless>();
        msg?.Show(false);
    }
}
}
