/*
 * Collects gameplay analytics and sends them as custom events to Unity Analytics, but only in
 * non-debug builds. Initialize is awaited once to start Unity Services, check consent and send a
 * game_start event. After that, FixedUpdate drives a one-minute tick that counts active minutes
 * per game mode in PlayerSettings and sends a time_spent event each time a mode's count reaches a
 * multiple of 60. Input callbacks set a shared interaction flag, and each tick clears it, so idle
 * minutes are not counted. Experience-point awards in Economy levels send throughput_increase when
 * a per-cycle maximum rises.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.Time;
using Steamworks;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game
{
    public class AnalyticsController : AbstractController
    {
        public TimeController TimeController;

        /// <summary>
        /// The length of one tracking tick. Each tick can add at most one minute to a mode's stored
        /// play time.
        /// </summary>
        private static readonly TimeSpan TimeTrackingPeriod = TimeSpan.FromMinutes(1);
        /// <summary>
        /// The number of counted minutes between time_spent events for one mode. For example, a
        /// stored count of 119 becomes 120, and 120 % 60 == 0, so an event is sent.
        /// </summary>
        private static readonly int TimeTrackingUnit = 60;

        /// <summary>
        /// The Unity time, in seconds, when the next tracking tick is due. It moves forward by
        /// exactly one period per tick, not by the period from the current time.
        /// </summary>
        private double nextTimeTracking;
        /// <summary>
        /// Set by any of the three input actions and cleared on each tick. A minute counts as
        /// played only if some input arrived since the previous tick.
        /// </summary>
        private bool wasRecentInteraction;

        private const string BuildType = "main";
        private const string BuildDist = "steam";

        /// <summary>
        /// Links an analytics key to a minute counter stored in PlayerSettings. The implementations
        /// hold no state of their own, so IncrementPlayTime can create a new one on every tick.
        /// </summary>
        private interface IPlayTimeDivisionSegment
        {
            string AnalyticsKey { get; }
            int PlayTime { get; set; }
        }

        private class TimetablePlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => "play-timetable";
            public int PlayTime
            {
                get => PlayerSettings.GetTimetablePlayTime();
                set => PlayerSettings.SetTimetablePlayTime(value);
            }
        }

        private class EndlessPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => "play-endless";
            public int PlayTime
            {
                get => PlayerSettings.GetEndlessPlayTime();
                set => PlayerSettings.SetEndlessPlayTime(value);
            }
        }

        private class EndlessHappyPassengersPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => "play-endless-happypassengers";
            public int PlayTime
            {
                get => PlayerSettings.GetEndlessHappyPassengersPlayTime();
                set => PlayerSettings.SetEndlessHappyPassengersPlayTime(value);
            }
        }

        private class WavesPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => "play-waves";
            public int PlayTime
            {
                get => PlayerSettings.GetWavesPlayTime();
                set => PlayerSettings.SetWavesPlayTime(value);
            }
        }

        private class EditorPlayTime : IPlayTimeDivisionSegment
        {
            public string AnalyticsKey => "editor";
            public int PlayTime
            {
                get => PlayerSettings.GetEditorTime();
                set => PlayerSettings.SetEditorTime(value);
            }
        }

        private Dictionary<string, object> EventData {
            get {
                var gameTime = TimeController.CurrentTime;
                var toMinuteAccuracyTime = new TimeSpan(gameTime.Days, gameTime.Hours, gameTime.Minutes);
                var data =  new Dictionary<string, object> {
                    {"gametime", toMinuteAccuracyTime}
                };
                return data;
            }
        }

        /// <summary>
        /// Debug builds never initialize the service or send events. Every public entry point and
        /// FixedUpdate check this first.
        /// </summary>
        private static bool SendEvents => !Debug.isDebugBuild;

        protected override void Awake()
        {
            base.Awake();
            // The first tick is due one period after Awake, not at startup.
            nextTimeTracking = UnityEngine.Time.time + TimeTrackingPeriod.TotalSeconds;
        }

        public async Task Initialize()
        {
            if (!SendEvents)
            {
                return;
            }

            try
            {
                // Unity Services must be initialized before AnalyticsService.Instance is used.
                // Only ConsentCheckException is caught here, so any other failure propagates out
                // of Initialize and game_start is not sent.
                await Unity.Services.Core.UnityServices.InitializeAsync();        
                await AnalyticsService.Instance.CheckForRequiredConsents();
            }
            catch (ConsentCheckException e)
            {
                // A failed consent check is only logged, and execution still goes on to send
                // game_start.
                Debug.LogWarning("ConsentCheckException: " + e.Reason);
            }

            var data = new Dictionary<string, object>
            {
                { "build_type", BuildType },
                { "build_dist", BuildDist },
                { "game_version", Application.version }
            };
            // The raw Steam ID is not sent. The ID plus a fixed suffix is hashed with SHA-256 and
            // sent base64-encoded as "drp", so the same account gives the same value in every
            // session.
            var hash = Utils.StringUtils.SHA256Hash($"{SteamClient.SteamId.Value}SALT_PLACEHOLDER");
            var base64EncodedHash = Convert.ToBase64String(hash);
            data["drp"] = base64EncodedHash;
            
            SendCustomEvent("game_start", data);
        }

        private async void Start()
        {
        }

        private void OnEnable()
        {
            // Each subscription here has a matching removal in OnDisable. A handler left attached
            // would keep setting the flag or sending events after the component is disabled.
            Deps.InputActions.GameControls.PrimaryAction.performed += RegisterInteraction;
            Deps.InputActions.GameControls.SecondaryAction.performed += RegisterInteraction;
            Deps.InputActions.GameControls.Configure.performed += RegisterInteraction;
            Deps.EventManager.ExperiencePointsAwarded += OnExperiencePointsAwarded;
        }

        private void OnDisable()
        {
            Deps.InputActions.GameControls.PrimaryAction.performed -= RegisterInteraction;
            Deps.InputActions.GameControls.SecondaryAction.performed -= RegisterInteraction;
            Deps.InputActions.GameControls.Configure.performed -= RegisterInteraction;
            Deps.EventManager.ExperiencePointsAwarded -= OnExperiencePointsAwarded;
        }
        
        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!SendEvents)
            {
                return;
            }

            // Tracking waits until the scene controller reports it has bootstrapped, so the
            // game-mode and level lookups below have something to read.
            if (!Deps.SceneController.Bootstrapped)
            {
                return;
            }

            TrackPlayTime();
        }

        /// <summary>
        /// Runs on every fixed step but does work at most once per due tick. The tick time moves
        /// forward even when no input occurred, so an idle minute is lost, not carried over.
        /// </summary>
        private void TrackPlayTime()
        {
            // The tick time is not advanced while the main menu is shown. After leaving the menu,
            // the overdue checks pass on the following fixed steps until nextTimeTracking catches
            // up with the current time. Only the first of them can count a minute, because it
            // clears the interaction flag.
            if (Deps.MenuController.MainMenuShown)
            {
                return;
            }
            
            if (UnityEngine.Time.time < nextTimeTracking)
            {
                return;
            }
            nextTimeTracking += TimeTrackingPeriod.TotalSeconds;
            
            if (!wasRecentInteraction)
            {
                return;
            }
            wasRecentInteraction = false;

            // Returns null both when the mode has no counter and when the new count is not a
            // multiple of 60. So an event is sent only at each 60-minute boundary.
            var playTimeModeFragment = IncrementPlayTime();
            
            if (playTimeModeFragment == null)
            {
                return;
            }

            var eventData = new Dictionary<string, object>
            {
                { "play_time_division", playTimeModeFragment.AnalyticsKey },
                { "build_dist", BuildDist },
                { "build_type", BuildType },
                { "game_version", Application.version }
            };

            switch (Deps.CurrentMode)
            {
                case GameMode.Play:
                    // Economy levels add the map, real play time, cycle and the three per-cycle
                    // throughput maxima. Other scoring models and the editor send only the base
                    // fields.
                    if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy)
                    {
                        eventData["map_uuid"] = Deps.LevelController.CurrentLevel.LevelDefinition.Uuid;
                        eventData["game_play_time"] = Deps.GameControllers.TimeController.RealPlayTime.TotalMinutes;
                        eventData["cycle"] = Deps.GameControllers.TimeController.CurrentCycleOrdinal;
                        eventData["green_throughput_max"] = Deps.GameControllers.Wallet.PrimaryPointsPerCycleReachedMax;
                        eventData["red_throughput_max"] = Deps.GameControllers.Wallet.SecondaryPointsPerCycleReachedMax;
                        eventData["blue_throughput_max"] = Deps.GameControllers.Wallet.TertiaryPointsPerCycleReachedMax;
                    }
                    break;
            }

            SendCustomEvent("time_spent", eventData);
        }

        /// <summary>
        /// Picks the counter for the current mode and adds one minute to the stored value. In Play
        /// mode the level's scoring model decides the counter, and Economy is split by whether
        /// happy passengers are enabled. The guarded Economy case must stay before the plain
        /// Economy case, or the happy-passengers counter would never be chosen.
        /// </summary>
        private IPlayTimeDivisionSegment IncrementPlayTime()
        {
            IPlayTimeDivisionSegment playTimeMode;
            switch (Deps.CurrentMode)
            {
                case GameMode.Play:
                    switch (Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel)
                    {
                        case ScoringModel.Score:
                            playTimeMode = new TimetablePlayTime();
                            break;
                        case ScoringModel.Economy when Deps.LevelController.StartSettings.HappyPassengersEnabled:
                            playTimeMode = new EndlessHappyPassengersPlayTime();
                            break;
                        case ScoringModel.Economy:
                            playTimeMode = new EndlessPlayTime();
                            break;
                        case ScoringModel.RushHour:
                            playTimeMode = new WavesPlayTime();
                            break;
                        default:
                            playTimeMode = null;
                            break;
                    }
                    break;
                case GameMode.Editor:
                    playTimeMode = new EditorPlayTime();
                    break;
                default:
                    playTimeMode = null;
                    break;
            }

            if (playTimeMode == null)
            {
                return null;
            }

            var playTime = playTimeMode.PlayTime;
            playTime++;
            playTimeMode.PlayTime = playTime;
            // The count is persisted before this check, so minutes between boundaries are still
            // saved.
            if (playTime % TimeTrackingUnit != 0)
            {
                return null;
            }

            return playTimeMode;
        }

        private void RegisterInteraction(InputAction.CallbackContext obj)
        {
            wasRecentInteraction = true;
        }

        /// <summary>
        /// Sends throughput_increase only in Play mode on Economy levels, and only when the
        /// wallet's per-cycle maximum for that colour now differs from the maximum passed in from
        /// before the award. For example, a before-value of 12 and a wallet maximum of 15 send
        /// green_throughput_max = 15.
        /// </summary>
        private void OnExperiencePointsAwarded(ResearchController.ResearchType researchType, int amount, int maxPointsPerCycleBeforeAward)
        {
            if (!SendEvents)
            {
                return;
            }

            if (Deps.CurrentMode != GameMode.Play)
            {
                return;
            }

            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                return;
            }

            // Any research type other than Green, Red or Blue falls back to the before-value. The
            // equality check below then returns early, so the key switch further down is only
            // reached for these three colours.
            var newValue = researchType switch
            {
                ResearchController.ResearchType.Green => Context.Ctx.Deps.GameControllers.Wallet.PrimaryPointsPerCycleReachedMax,
                ResearchController.ResearchType.Red => Context.Ctx.Deps.GameControllers.Wallet.SecondaryPointsPerCycleReachedMax,
                ResearchController.ResearchType.Blue => Context.Ctx.Deps.GameControllers.Wallet.TertiaryPointsPerCycleReachedMax,
                _ => maxPointsPerCycleBeforeAward
            };

            if (maxPointsPerCycleBeforeAward == newValue)
            {
                return;  // not increased
            }

            var eventData = new Dictionary<string, object>
            {
                { "build_dist", BuildDist },
                { "build_type", BuildType },
                { "game_version", Application.version },
                { "map_uuid", Deps.LevelController.CurrentLevel.LevelDefinition.Uuid },
                { "game_play_time", Deps.GameControllers.TimeController.RealPlayTime.TotalMinutes },
                { "cycle", Deps.GameControllers.TimeController.CurrentCycleOrdinal },
                { researchType switch
                        {
                            ResearchController.ResearchType.Green => "green_throughput_max",
                            ResearchController.ResearchType.Red => "red_throughput_max",
                            ResearchController.ResearchType.Blue => "blue_throughput_max"
                        }, newValue }
            };
            SendCustomEvent("throughput_increase", eventData);
        }

        /// <summary>
        /// Sends the chapter name with only the build fields. Unlike the other events, it has no
        /// game_version.
        /// </summary>
        public void SendStoryStep(string chapterName)
        {
            if (!SendEvents)
            {
                return;
            }

            SendCustomEvent("story_step", new Dictionary<string, object> {
                { "chapter_name", chapterName },
                { "build_dist", BuildDist },
                { "build_type", BuildType }
            });
        }

        /// <summary>
        /// Catches and logs every exception from the analytics call, so a failed send never reaches
        /// the gameplay code that triggered it.
        /// </summary>
        private static void SendCustomEvent(string eventName, Dictionary<string, object> eventData)
        {
            try
            {
                AnalyticsService.Instance.CustomData(eventName, eventData);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
