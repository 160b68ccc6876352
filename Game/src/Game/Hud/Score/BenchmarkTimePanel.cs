/*
 * Shows, during Rush Hour levels, a benchmark duration for the current wave and how far the
 * player's real play time is ahead of or behind it. Three benchmark domains (global, friends, own
 * best game) are fetched from the waves score and cached in nullable fields. The domain selected
 * on the shared IncreasingScore controller decides which cached value is shown. Level start picks
 * the domain, wave start and benchmark overrides force a reload, and each UI update recomputes the
 * signed delta. Only the switch tooltip matching the selected domain is active, and
 * NextBenchmarkReference cycles through the domains.
 */
using System;
using Game.Achievements;
using Game.Level;
using Game.Level.Waves;
using Game.Score;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Hud.Score
{
public class BenchmarkTimePanel : Controller.AbstractUiView
{
    [SerializeField] private TMPro.TextMeshProUGUI benchmarkTimeText;
    [SerializeField] private TMPro.TextMeshProUGUI benchmarkTimeDeltaText;

    [SerializeField] private Color fasterThenBenchmarkColor;
    [SerializeField] private Color slowerThenBenchmarkColor;

    [SerializeField] private Tooltip switchBenchmarkGlobal;
    [SerializeField] private Tooltip switchBenchmarkFriends;
    [SerializeField] private Tooltip switchBenchmarkPersonal;

    /// <summary>
    /// Cached benchmark durations per domain for the current wave; null means either not fetched
    /// yet or no benchmark exists, and a null field is queried again on the next fetch.
    /// </summary>
    private TimeSpan? benchmarkTimeGlobal;
    private TimeSpan? benchmarkTimeFriends;
    private TimeSpan? benchmarkTimePersonal;
    /// <summary>
    /// Copy of whichever cached value matches the current domain, set by FetchBenchmarkTime; null
    /// makes the panel show placeholder text.
    /// </summary>
    private TimeSpan? benchmarkTimeShown;

    protected override void Awake()
    {
        base.Awake();

        SetupTooltips();
        
        // These subscriptions are made in Awake and removed in OnDestroy, so they last the
        // object's whole lifetime, even while the panel is hidden.
        Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        Deps.EventManager.OnWaveStarted += RefreshBenchmarks;
        Deps.EventManager.BenchmarkOverrideSet += RefreshBenchmarks;
    }

    /// <summary>
    /// Each tooltip gets its own domain's label first. The second label is the domain
    /// NextBenchmarkReference moves to from it: Global then own best, Friends then Global, own best
    /// then Friends.
    /// </summary>
    private void SetupTooltips()
    {
        var labelGlobal = Deps.GameControllers.IncreasingScore.GetBenchmarkLabel(IncreasingScore.BenchmarkDomain.Global);
        var labelFriends = Deps.GameControllers.IncreasingScore.GetBenchmarkLabel(IncreasingScore.BenchmarkDomain.Friends);
        var labelPersonal = Deps.GameControllers.IncreasingScore.GetBenchmarkLabel(IncreasingScore.BenchmarkDomain.OwnBestGame);

        switchBenchmarkGlobal.LocalizationParameters = new object[] { labelGlobal, labelPersonal };
        switchBenchmarkFriends.LocalizationParameters = new object[] { labelFriends, labelGlobal };
        switchBenchmarkPersonal.LocalizationParameters = new object[] { labelPersonal, labelFriends };
    }

    private void OnDestroy()
    {
        Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
        Deps.EventManager.OnWaveStarted -= RefreshBenchmarks;
        Deps.EventManager.BenchmarkOverrideSet -= RefreshBenchmarks;
    }

    private void OnLevelStarted(object[] args)
    {
        // Trial continuations of Rush Hour and every other scoring model hide the panel.
        if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour && Deps.LevelController.StartSettings.ContinuationFlag != "RushHourTrial")
        {
            Show();
            // Starts from the player's saved domain preference.
            Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = PlayerSettings.GetBenchmarkReference();
            FetchBenchmarkTime();
            // If the preferred domain has no benchmark, falls back to the first domain that has
            // one, in the order Global, Friends, own best game. If none has one, the preference is
            // kept and the placeholders stay.
            if (!benchmarkTimeShown.HasValue)
            {
                if (benchmarkTimeGlobal.HasValue)
                {
                    Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = IncreasingScore.BenchmarkDomain.Global;
                }
                else if (benchmarkTimeFriends.HasValue)
                {
                    Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = IncreasingScore.BenchmarkDomain.Friends;
                }
                else if (benchmarkTimePersonal.HasValue)
                {
                    Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = IncreasingScore.BenchmarkDomain.OwnBestGame;
                }
            }

            // Activates the matching tooltip and refetches, so benchmarkTimeShown follows a domain
            // changed by the fallback.
            SetBenchmarkReference();
        }
        else
        {
            Hide();
        }
    }
	
    /// <summary>
    /// Runs on wave start and benchmark override. It rebuilds the tooltip labels and reloads every
    /// domain, since the cached durations were fetched for an earlier wave ordinal or before the
    /// override.
    /// </summary>
    private void RefreshBenchmarks()
    {
        SetupTooltips();
        FetchBenchmarkTime(true);
    }

    protected override void OnUiUpdate()
    {
        base.OnUiUpdate();

        // Skipped while the waves score animation runs, which leaves the last delta text on
        // screen.
        if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour && !Deps.WavesScore.AnimationInProgress)
        {
            if (benchmarkTimeShown.HasValue)
            {
                // A positive delta means slower than the benchmark: real time 5:30 against 5:00
                // gives a plus sign and the slower color. Equal or shorter times get a minus sign
                // and the faster color, so a zero delta reads as minus zero.
                var benchmarkDelta = Deps.GameControllers.TimeController.RealPlayTime.Subtract(benchmarkTimeShown.Value);

                benchmarkTimeDeltaText.text = benchmarkDelta > TimeSpan.Zero
                    ? "+" + StringUtils.TimeMMSS(benchmarkDelta)
                    : "-" + StringUtils.TimeMMSS(benchmarkDelta.Negate());

                benchmarkTimeDeltaText.color = benchmarkDelta > TimeSpan.Zero ? slowerThenBenchmarkColor : fasterThenBenchmarkColor;
            }
            else
            {
                // With no benchmark yet, the fetch is retried on every update until one appears.
                FetchBenchmarkTime();

                benchmarkTimeDeltaText.text = "--:--";
                benchmarkTimeDeltaText.color = fasterThenBenchmarkColor;
            }
        }
    }

    private void FetchBenchmarkTime(bool forceReload = false)
    {
        // Without a running waves script there is no wave ordinal, so the cached values and texts
        // stay as they are.
        if (WavesLevel.CurrentScript == null)
        {
            return;
        }
        
        // Domains already holding a value are not queried again unless forceReload is set.
        if (forceReload || !benchmarkTimeGlobal.HasValue)
        {
            benchmarkTimeGlobal = Deps.WavesScore.GetBenchmarkWaveDuration(IncreasingScore.BenchmarkDomain.Global, WavesLevel.CurrentScript.WaveOrdinal);
        }
        if (forceReload || !benchmarkTimeFriends.HasValue)
        {
            benchmarkTimeFriends = Deps.WavesScore.GetBenchmarkWaveDuration(IncreasingScore.BenchmarkDomain.Friends, WavesLevel.CurrentScript.WaveOrdinal);
        }
        if (forceReload || !benchmarkTimePersonal.HasValue)
        {
            benchmarkTimePersonal = Deps.WavesScore.GetBenchmarkWaveDuration(IncreasingScore.BenchmarkDomain.OwnBestGame, WavesLevel.CurrentScript.WaveOrdinal);
        }

        // Copies the value for the selected domain; any other domain value clears it.
        switch (Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain)
        {
            case IncreasingScore.BenchmarkDomain.OwnBestGame:
                benchmarkTimeShown = benchmarkTimePersonal;
                break;

            case IncreasingScore.BenchmarkDomain.Friends:
                benchmarkTimeShown = benchmarkTimeFriends;
                break;

            case IncreasingScore.BenchmarkDomain.Global:
                benchmarkTimeShown = benchmarkTimeGlobal;
                break;

            default:
                benchmarkTimeShown = null;
                break;
        }
        
        benchmarkTimeText.text = !benchmarkTimeShown.HasValue ? "--:--:--" : StringUtils.TimeHHMMSS(benchmarkTimeShown.Value);
    }

    private void SetBenchmarkReference()
    {
        // Only the tooltip of the current domain stays active; a domain outside the three leaves
        // all of them inactive.
        switchBenchmarkGlobal.gameObject.SetActive(Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain == IncreasingScore.BenchmarkDomain.Global);
        switchBenchmarkFriends.gameObject.SetActive(Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain == IncreasingScore.BenchmarkDomain.Friends);
        switchBenchmarkPersonal.gameObject.SetActive(Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain == IncreasingScore.BenchmarkDomain.OwnBestGame);
        FetchBenchmarkTime(false);
    }

    public void NextBenchmarkReference()
    {
        // Cycles from own best game to Friends, then to Global, and back to own best game. It then
        // applies the new domain to the tooltips and the shown time.
        var nextReference = Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain switch
        {
            IncreasingScore.BenchmarkDomain.OwnBestGame => IncreasingScore.BenchmarkDomain.Friends,
            IncreasingScore.BenchmarkDomain.Friends => IncreasingScore.BenchmarkDomain.Global,
            IncreasingScore.BenchmarkDomain.Global => IncreasingScore.BenchmarkDomain.OwnBestGame
        };

        Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = nextReference;
        SetBenchmarkReference();
    }
    
}
}
