/*
 * Draws a line graph of per-wave durations for the current game against a chosen benchmark domain
 * (global, friends or the player's own best). The three public setters, presumably wired to the
 * buttons, all go through SetBenchmarkReference, which highlights one button, writes the domain to
 * the shared score controller and starts a redraw coroutine. The selected domain lives on that
 * controller rather than in this view, and OnShow reads it back. The redraw fetches durations for
 * waves 1 to 10 from the waves score, builds two coloured datasets and marks the wave now being
 * played.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Level.Waves;
using static Game.Score.IncreasingScore;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud
{
    public class RushHourProgressGraph : global::Game.Controller.AbstractUiView
    {
        [SerializeField]
        NormalButton switchBenchmarkWorldButton;
        [SerializeField]
        NormalButton switchBenchmarkFriendsButton;
        [SerializeField]
        NormalButton switchBenchmarkPersonalButton;

        [SerializeField]
        GraphIntTimeSpan waveBenchmarksGraph;

        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsCurrentTime;
        [SerializeField] private CachedLocalizedString lsBenchmarkGraphXDescription;
        [SerializeField] private CachedLocalizedString lsBenchmarkGraphYDescription;
        [SerializeField] private CachedLocalizedString lsGraphTitle;

        /// <summary>
        /// Reads and writes go straight through to the controller, with no local copy, so every
        /// read returns whatever domain was stored most recently.
        /// </summary>
        private BenchmarkDomain currentBenchmarkDomain
        {
            get => Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain;
            set => Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = value;
        }

        protected override void OnShow()
        {
            base.OnShow();
            
            // Reapplies the stored domain, so the highlighted button and the graph match the last
            // choice each time the view opens.
            SetBenchmarkReference(currentBenchmarkDomain);
        }
        
        public void SetWorldBenchmark()
        {
            SetBenchmarkReference(BenchmarkDomain.Global);
        }

        public void SetFriendsBenchmark()
        {
            SetBenchmarkReference(BenchmarkDomain.Friends);
        }

        public void SetPersonalBenchmark()
        {
            SetBenchmarkReference(BenchmarkDomain.OwnBestGame);
        }

        private void SetBenchmarkReference(BenchmarkDomain benchmarkDomain)
        {
            // The current game can't be compared with itself, so it falls back to the player's
            // best game.
            if (benchmarkDomain == BenchmarkDomain.CurrentGame)
                benchmarkDomain = BenchmarkDomain.OwnBestGame;

            // All three are cleared first, so after the switch at most one button is highlighted;
            // a domain outside these three cases leaves none highlighted.
            switchBenchmarkWorldButton.ClearHighlight();
            switchBenchmarkFriendsButton.ClearHighlight();
            switchBenchmarkPersonalButton.ClearHighlight();

            switch (benchmarkDomain)
            {
                case BenchmarkDomain.Global:
                    switchBenchmarkWorldButton.Highlight();
                    break;
                case BenchmarkDomain.Friends:
                    switchBenchmarkFriendsButton.Highlight();
                    break;
                case BenchmarkDomain.OwnBestGame:
                    switchBenchmarkPersonalButton.Highlight();
                    break;
            }

            // Stored on the score controller, so the chosen domain survives the view being closed
            // and shown again.
            Deps.GameControllers.IncreasingScore.CurrentBenchmarkDomain = benchmarkDomain;

            // Each call starts a new coroutine and earlier ones keep running. Because each reads
            // the domain only after its wait, two quick presses both draw the domain chosen last.
            StartCoroutine(DrawGraphAsync());
        }

        private IEnumerator DrawGraphAsync()
        {
            // Waits two frames, presumably so layout settles before the graph measures itself.
            yield return null;
            yield return null;

            // The domain is read after the two-frame wait, so the label and the benchmark series
            // come from the same, latest choice.
            var benchmarkLabel = Deps.GameControllers.IncreasingScore.GetBenchmarkLabel(currentBenchmarkDomain);

            var currentGameDurations = new List<Tuple<int, TimeSpan>>();
            var benchmarkGameDurations = new List<Tuple<int, TimeSpan>>();
                
            // Always plots waves 1 to 10; a wave with no recorded duration is plotted as zero
            // rather than dropped.
            for (int i = 1; i <= 10; i++)
            {
                // Each point pairs the wave number (the X value) with its duration. A missing
                // duration becomes zero, so both lists always hold ten points.
                currentGameDurations.Add(new Tuple<int, TimeSpan>(
                    i, Deps.WavesScore.GetBenchmarkWaveDuration(BenchmarkDomain.CurrentGame, i) ?? TimeSpan.Zero));
                benchmarkGameDurations.Add(new Tuple<int, TimeSpan>(
                    i, Deps.WavesScore.GetBenchmarkWaveDuration(currentBenchmarkDomain, i) ?? TimeSpan.Zero));
            }

            // There are exactly two datasets: the current game in the secondary UI colour and the
            // benchmark, labelled with its domain name, in orange.
            var data = new Dictionary<DatasetMetaData, List<Tuple<int, TimeSpan>>>()
            {
                { new DatasetMetaData(lsCurrentTime.GetLocalizedString(), Deps.Colors.UiSecondaryColor), currentGameDurations },
                { new DatasetMetaData(benchmarkLabel, Deps.Colors.UiOrange), benchmarkGameDurations }
            };

            // The Y axis is fixed at 0 to 1 minute, and the label prints only minutes and seconds,
            // so anything an hour or longer wraps.
            waveBenchmarksGraph.ShowGraph(data, Graph<int, TimeSpan>.GraphVisualType.horizontalLineGraph,
                0, 10, TimeSpan.Zero, TimeSpan.FromMinutes(1),
                _x => $"{_x}",
                _y => $"{_y.Minutes:D2}:{_y.Seconds:D2}",
                lsBenchmarkGraphXDescription.GetLocalizedString(), 
                lsBenchmarkGraphYDescription.GetLocalizedString(), 
                lsGraphTitle.GetLocalizedString(), 10);

            // Marks the wave currently being played.
            waveBenchmarksGraph.HighlightDataPoint(WavesLevel.CurrentScript.WaveOrdinal);
        }
    }
}
