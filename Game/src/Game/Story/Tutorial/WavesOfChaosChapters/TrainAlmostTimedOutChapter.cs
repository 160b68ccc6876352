    /*
     * Warns when a train has been stopped at a station for a set window of time, using one of four
     * narrations in rotation. The window runs from three quarters of the level's train enter
     * timeout up to the full timeout. Stations active at each wave start are recorded, and
     * ShouldActivate scans their waiting trains every time it is read. The per-wave flag stops a
     * second warning in the same wave. The timeout and the narration rotation are saved, while the
     * warning time is recomputed from the current level on construction.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Game.Context;
    using Game.Narrations;
    using Game.Railroad;
    namespace Game.Story.Tutorial.WavesOfChaosChapters
    {
        public class TrainAlmostTimedOutChapter : NarrativeChapter
        {
            [System.Serializable]
            public class TrainAlmostTimedOutChapterState : SavedNarrativeChapterState
            {
                private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
                private readonly TimeSpan trainTimeout;

                private TrainAlmostTimedOutChapterState()
                {
                }

                public TrainAlmostTimedOutChapterState(TrainAlmostTimedOutChapter item) : base(item)
                {
                    narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                    trainTimeout = item.trainTimeout;
                }

                public override Chapter Load()
                {
                    // The object initializer runs after the constructor, so the saved timeout
                    // replaces the one read from the current level. warningTime keeps the value
                    // the constructor derived.
                    TrainAlmostTimedOutChapter chapter = new TrainAlmostTimedOutChapter
                    {
                        trainTimeout = trainTimeout
                    };
                    narrations?.Load(chapter.narrations);
                    LoadBase(chapter);
                    return chapter;
                }
            }
            
            /// <summary>
            /// This list only grows; a station recorded at one wave start stays in the scan after
            /// it goes inactive.
            /// </summary>
            private readonly List<Station> stations = new List<Station>();
            private bool wasPlayedInThisWave;
            private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();
            private readonly TimeSpan warningTime;
            private TimeSpan trainTimeout;
                    
            /// <summary>
            /// The window is half-open. With a 60-second timeout the warning time is 45 s, so a
            /// train stopped 50 s qualifies while one stopped 60 s does not.
            /// </summary>
            public override bool ShouldActivate => !wasPlayedInThisWave && !PlayerSettings.HasMutedRushNarrations() &&
                stations.Any(station => station.WaitingTrains.Any(train => (Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince >= warningTime) && (Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince < trainTimeout)));

                    public override bool Reusable => true;

                    public TrainAlmostTimedOutChapter()
                    {
                        narrations.WithNarration("train_almost_timedout1_woc")
                            .WithNarration("train_almost_timedout2_woc")
                            .WithNarration("train_almost_timedout3_woc")
                            .WithNarration("train_almost_timedout4_woc");
                        
                        trainTimeout = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value;
                        
                        // Subtracts a quarter of the timeout, computed in ticks: 60 s gives 60 -
                        // 15 = 45 s.
                        warningTime = new TimeSpan(trainTimeout.Ticks - (trainTimeout.Ticks / 4));
                    }

                    protected override void AfterActivationOrLoadAsActive()
                    {
                        // Subscribes to wave starts only once the chapter is active or loaded as
                        // active; OnRegister calls OnWaveStarted directly for the current wave.
                        base.AfterActivationOrLoadAsActive();
                        Ctx.Deps.EventManager.OnWaveStarted += OnWaveStarted;
                    }

                    public override void OnActivate()
                    {
                        base.OnActivate();
                        // There is no latch to clear here; the stall window alone decides
                        // activation.
                        wasPlayedInThisWave = true;
                        RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
                    }

                    public override void OnRegister()
                    {
                        base.OnRegister();
                        OnWaveStarted();
                    }
        
                    public override void OnDestroy()
                    {
                        base.OnDestroy();
                        Ctx.Deps.EventManager.OnWaveStarted -= OnWaveStarted;
                    }
        
                    private void OnWaveStarted()
                    {
                        wasPlayedInThisWave = false;
                        Ctx.Deps.StationRepository.GetStations().ForEach(station =>
                        {
                            if (station.Active && !stations.Contains(station))
                            {
                                stations.Add(station);
                            }
                        });
                    }

                    public override SavedChapterState GetSavedState()
                    {
                        return new TrainAlmostTimedOutChapterState(this);
                    }
                }
    }
