    /*
     * Warns that a station has run out of free platforms, choosing between two narration pools. A
     * normal pool of four is used by default, and a pool of five is used when a train has waited
     * too long. Train-waiting and train-spawned events re-evaluate shouldActivate for the train's
     * first scheduled station and remember that station. OnActivate reads that station to pick the
     * pool, then picks a random narration not yet played. The played flag of each narration
     * survives saves and is matched back by key, while the per-wave flag resets on each wave
     * start.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Game.Context;
    using Game.Narrations;
    using Game.Railroad;
    using Game.Train;
    using UnityEngine;
    namespace Game.Story.Tutorial.WavesOfChaosChapters
    {
        public class RunOutOfPlatformsRiskChapter : NarrativeChapter
        {
            /// <summary>
            /// Holds one narration key, its played flag and the pool it belongs to. True in the
            /// last field marks the pool used when a waiting train has exceeded the warning time.
            /// </summary>
            [Serializable]
            private class NarrationToPlay
            {
                public string narrationKey;
                public bool narrationPlayedState;
                public bool isItOutOfPlatformsWithWaitingTrains;

                private NarrationToPlay() { }

                public NarrationToPlay(string narrationKey, bool narrationPlayedState, bool isItOutOfPlatformsWithWaitingTrains)
                {
                    this.narrationKey = narrationKey;
                    this.narrationPlayedState = narrationPlayedState;
                    this.isItOutOfPlatformsWithWaitingTrains = isItOutOfPlatformsWithWaitingTrains;
                }
            }

            [System.Serializable]
            public class RunOutOfPlatformsRiskChapterState : SavedNarrativeChapterState
            {
                private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>();
                
                private RunOutOfPlatformsRiskChapterState()
                {
                }

                public RunOutOfPlatformsRiskChapterState(RunOutOfPlatformsRiskChapter item) : base(item)
                {
                    // Stores the chapter's own NarrationToPlay objects, so the snapshot holds
                    // references to them rather than copies.
                    item.narrations.ForEach(narration => { narrations.Add(narration); });
                }

                public override Chapter Load()
                {
                    RunOutOfPlatformsRiskChapter chapter = new RunOutOfPlatformsRiskChapter();

                    int ordinal = 0;

                    // Maps each default key to its index. ordinal++ runs once per element in list
                    // order, so the first key gets 0, the next gets 1, and so on.
                    var orinalPositions = chapter.narrations
                        .ToDictionary(n => n.narrationKey, _ => ordinal++);

                    // Each saved entry replaces the default at the matching index and keeps its
                    // played flag. Keys no longer in the default list are dropped, and defaults
                    // missing from the save stay unplayed. For example, a saved
                    // out_of_platforms_risk3_woc marked played replaces index 2.
                    foreach (var narration in narrations)
                    {
                        if (orinalPositions.ContainsKey(narration.narrationKey))
                        {
                            int originalPosition = orinalPositions[narration.narrationKey];
                            chapter.narrations[originalPosition] = narration;
                        }
                    }
                    
                    LoadBase(chapter);
                    return chapter;
                }
            }
            
            private readonly List<NarrationToPlay> narrations = new List<NarrationToPlay>
            {
                new NarrationToPlay("out_of_platforms_risk1_woc", false, false),
                new NarrationToPlay("out_of_platforms_risk2_woc", false, false),
                new NarrationToPlay("out_of_platforms_risk3_woc", false, false),
                new NarrationToPlay("out_of_platforms_risk4_woc", false, false),
                new NarrationToPlay("run_out_of_platforms_with_trains_risk1_woc", false, true),
                new NarrationToPlay("run_out_of_platforms_with_trains_risk2_woc", false, true),
                new NarrationToPlay("run_out_of_platforms_with_trains_risk3_woc", false, true),
                new NarrationToPlay("run_out_of_platforms_with_trains_risk4_woc", false, true),
                new NarrationToPlay("run_out_of_platforms_with_trains_risk5_woc", false, true),
            };

            private Station stationRunOutOfPlatforms;

            /// <summary>
            /// How long a waiting train may stand still before the with-trains pool is used.
            /// </summary>
            private readonly TimeSpan warningTime;

            private bool wasPlayedInThisWave;

            private bool shouldActivate;

            /// <summary>
            /// shouldActivate is set only by the train events; this property adds the per-wave and
            /// mute checks.
            /// </summary>
            public override bool ShouldActivate => !wasPlayedInThisWave && shouldActivate &&
                                                   !PlayerSettings.HasMutedRushNarrations();

            public override bool Reusable => true;

            public RunOutOfPlatformsRiskChapter()
            {
                var trainFirstEnterTimeout = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value;
                
                // Three quarters of the timeout: a 120-second timeout gives 120 - 30 = 90 seconds.
                warningTime = new TimeSpan(trainFirstEnterTimeout.Ticks - trainFirstEnterTimeout.Ticks / 4);
                Ctx.Deps.EventManager.TrainWaiting += OnTrainWaiting;
                Ctx.Deps.EventManager.OnWaveStarted += OnWaveStarted;
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
            }

            public override void OnActivate()
            {
                base.OnActivate();
                wasPlayedInThisWave = true;
                shouldActivate = false;
                
                var currentTime = Ctx.Deps.GameControllers.TimeController.CurrentTime;
                
                // The check is strictly greater than the warning time, so a train stopped for
                // exactly the warning time still selects the normal pool.
                bool isItBigRisk = stationRunOutOfPlatforms.WaitingTrains.Any(train => currentTime - train.NotMovingSince > warningTime);
                
                // Narrations playing randomly (without particular repetitions)
                List<NarrationToPlay> unPlayedNarrations = narrations.Where(narration => narration.isItOutOfPlatformsWithWaitingTrains == isItBigRisk && narration.narrationPlayedState == false).ToList();
                
                NarrationToPlay narrationToPlay = null;
                
                if (unPlayedNarrations.Count > 0)
                {
                    narrationToPlay = unPlayedNarrations[UnityEngine.Random.Range(0, unPlayedNarrations.Count)]; // choose random but unplayed narration
                }
                
                // Once every narration in the chosen pool has played, the pool's flags are
                // cleared, so each narration plays once before any repeats. With four entries, the
                // fifth activation starts a new round.
                if (narrationToPlay == null) // if all narrations done reset state and draw from the beginning
                {
                    narrations.Where(narration => narration.isItOutOfPlatformsWithWaitingTrains == isItBigRisk).ForEach(narration => narration.narrationPlayedState = false);
                    unPlayedNarrations = narrations.Where(narration => narration.isItOutOfPlatformsWithWaitingTrains == isItBigRisk && narration.narrationPlayedState == false).ToList();
                    narrationToPlay = unPlayedNarrations[UnityEngine.Random.Range(0, unPlayedNarrations.Count)]; // choose random narration
                }

                if(narrationToPlay != null)
                {
                    narrationToPlay.narrationPlayedState = true; // set narration to played 
                
                    RunNarration(new NarrationDefinition(narrationToPlay.narrationKey).Immediately());
                }
            }

            public override void OnDestroy()
            {
                base.OnDestroy();
                // Unsubscribes all three handlers hooked in the constructor.
                Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, OnTrainSpawned);
                Ctx.Deps.EventManager.TrainWaiting -= OnTrainWaiting;
                Ctx.Deps.EventManager.OnWaveStarted -= OnWaveStarted;
            }

            private void OnWaveStarted()
            {
                wasPlayedInThisWave = false;
            }

            private void OnTrainWaiting(Train.Train train)
            {
                // After the warning has played this wave, further waiting trains are ignored until
                // the next wave start resets the flag.
                if (wasPlayedInThisWave) { return; }

                var station = train.FirstScheduled.Station;

                // The station is checked only while at least one train is on board and has not
                // finished its schedule.
                if (Ctx.Deps.TrainRepository.Trains.Count(trains => trains.OnBoard && !trains.FinishedSchedule) > 0)
                {

                    // All() passes inactive tracks and short-circuits on the first active non-occupied
                    // track; the station is recorded only when a track passes the check.
                    shouldActivate = station.Tracks.Values.All(track =>
                    {
                        if (!track.Active || track.AllocationState == Node.State.Occupied)
                        {
                            stationRunOutOfPlatforms = station;
                            return true;
                        }

                        return false;
                    });
                }
            }

            private void OnTrainSpawned(params object[] args)
            {
                if (wasPlayedInThisWave) { return; }

                // The first event argument is the spawned train.
                var spawnedTrain = (Train.Train)args[0];
                var station = spawnedTrain.FirstScheduled.Station;
                
                // This overwrites shouldActivate on every spawn. A spawn at a station with no
                // waiting trains, or with a free active track, clears an earlier pending warning.
                shouldActivate = station.WaitingTrains.Count > 0 && station.Tracks.Values.All(track =>
                {
                    if (!track.Active || track.AllocationState == Node.State.Occupied)
                    {
                        stationRunOutOfPlatforms = station;
                        return true;
                    }
                    return false;
                });
            }

            public override SavedChapterState GetSavedState()
            {
                return new RunOutOfPlatformsRiskChapterState(this);
            }
        }
    }
