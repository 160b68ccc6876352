    /*
     * Plays one of four rotating narrations once a platform shortage warned about by
     * RunOutOfPlatformsRiskChapter has eased. Each fixed tick latches shouldActivate while that
     * chapter is the story's active chapter. ShouldActivate also requires that nothing has played
     * this wave, that rush narrations are not muted, and that every station recorded at wave
     * starts has a free active track. OnWaveStarted runs at registration and on the wave event; it
     * resets the per-wave flag and adds newly active stations. Besides the base state, only the
     * narration rotation is saved.
     */
    using System.Collections.Generic;
    using System.Linq;
    using Game.Context;
    using Game.Narrations;
    using Game.Railroad;
    using UnityEngine;

    namespace Game.Story.Tutorial.WavesOfChaosChapters
    {
        public class PlatformsRiskFinishedChapter : NarrativeChapter
        {
            [System.Serializable]
            public class PlatformsRiskFinishedChapterState : SavedNarrativeChapterState
            {
                private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

                private PlatformsRiskFinishedChapterState()
                {
                }

                public PlatformsRiskFinishedChapterState(PlatformsRiskFinishedChapter item) : base(item)
                {
                    narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
                }

                public override Chapter Load()
                {
                    PlatformsRiskFinishedChapter chapter = new PlatformsRiskFinishedChapter();
                    // When the snapshot is null, the new chapter keeps its default rotation.
                    narrations?.Load(chapter.narrations);
                    LoadBase(chapter);
                    return chapter;
                }
            }

            /// <summary>
            /// This list only grows. Stations are added when they are active at a wave start and
            /// are never removed, so a station that later goes inactive still counts.
            /// </summary>
            private readonly List<Station> stations = new List<Station>();
            private bool wasPlayedInThisWave;
            private readonly MultipleChapterNarrations narrations = new MultipleChapterNarrations();
            private bool shouldActivate;
                    
            /// <summary>
            /// Every recorded station needs at least one track that is both active and Free. An
            /// empty station list makes All true.
            /// </summary>
            public override bool ShouldActivate => !wasPlayedInThisWave && shouldActivate &&
                !PlayerSettings.HasMutedRushNarrations() &&
                stations.All(station =>
                    station.Tracks.Values.Any(track => track.Active && track.AllocationState == Node.State.Free));

            public override bool Reusable => true;

            public PlatformsRiskFinishedChapter()
            {
                narrations.WithNarration("platforms_risk_finished1_woc")
                    .WithNarration("platforms_risk_finished2_woc")
                    .WithNarration("platforms_risk_finished3_woc")
                    .WithNarration("platforms_risk_finished4_woc");
                Ctx.Deps.EventManager.OnWaveStarted += OnWaveStarted;
            }

            public override void OnFixedUpdateCall()
            {
                // Once the flag is latched, the base per-tick update is skipped until OnActivate
                // clears it.
                if (shouldActivate) { return; }

                base.OnFixedUpdateCall();

                if (Ctx.Deps.StoryController.ActiveChapter is RunOutOfPlatformsRiskChapter)
                {
                    shouldActivate = true;
                }
            }

            public override void OnActivate()
            {
                base.OnActivate();
                wasPlayedInThisWave = true;
                shouldActivate = false;
                RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
            }

            public override void OnRegister()
            {
                base.OnRegister();
                // Seeds the station list and the per-wave flag for the wave already running at
                // registration.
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
                return new PlatformsRiskFinishedChapterState(this);
            }
        }
    }
