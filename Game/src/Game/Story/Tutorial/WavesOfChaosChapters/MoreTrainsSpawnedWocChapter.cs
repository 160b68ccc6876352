/*
 * A reusable narration that remarks on extra waiting trains at most once per wave: it fires when a
 * train starts waiting while some train is on board mid-schedule, unless rush narrations are
 * muted. The constructor subscribes to train-waiting and wave-start events, so listening starts
 * when the chapter is built, including by Load, and ends in OnDestroy. OnTrainWaiting arms
 * shouldActivate, OnActivate disarms it and marks the wave as played, and OnWaveStarted clears
 * that mark.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Train;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    public class MoreTrainsSpawnedWocChapter : NarrativeChapter
    {
        private bool shouldActivate;
        private bool wasPlayedInThisWave;
        
        /// <summary>
        /// All three must hold; muting rush narrations blocks activation even when armed.
        /// </summary>
        public override bool ShouldActivate => !wasPlayedInThisWave && shouldActivate && !PlayerSettings.HasMutedRushNarrations();

        public override bool Reusable => true;
        private readonly MultipleChapterNarrations narrations = new();

        public MoreTrainsSpawnedWocChapter()
        {
            narrations
                .WithNarration("more_waiting_trains_spawned1_woc")
                .WithNarration("more_waiting_trains_spawned2_woc")
                .WithNarration("more_waiting_trains_spawned3_woc");
            
            Ctx.Deps.EventManager.TrainWaiting += OnTrainWaiting;
            Ctx.Deps.EventManager.OnWaveStarted += OnWaveStarted;
        }
        
        public override void OnActivate()
        {
            base.OnActivate();
            // Both flags are reset, so the chapter cannot fire again until a new wave starts and
            // another waiting event arms it.
            wasPlayedInThisWave = true;
            shouldActivate = false;
            RunNarration(new NarrationDefinition(narrations.GetNextRandomNarration()).Immediately());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TrainWaiting -= OnTrainWaiting;
            Ctx.Deps.EventManager.OnWaveStarted -= OnWaveStarted;
        }

        private void OnWaveStarted()
        {
            wasPlayedInThisWave = false;
        }

        private void OnTrainWaiting(Train.Train train)
        {
            if (wasPlayedInThisWave) return;
            
            // A count above zero means at least one train is on board with an unfinished schedule;
            // it need not be the waiting train.
            if (Ctx.Deps.TrainRepository.Trains.Count(t => t.OnBoard && !t.FinishedSchedule) > 0)
            {
                shouldActivate = true;
            }
        }
        
        public override SavedChapterState GetSavedState() => new MoreTrainsSpawnedWocChapterState(this);
        
        [Serializable]
        public class MoreTrainsSpawnedWocChapterState : SavedNarrativeChapterState
        {
            private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;

            private MoreTrainsSpawnedWocChapterState() {}
            
            public MoreTrainsSpawnedWocChapterState(MoreTrainsSpawnedWocChapter item) : base(item)
            {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
            }

            public override Chapter Load()
            {
                // Only the narration rotation is restored; the wave flags start false.
                var chapter = new MoreTrainsSpawnedWocChapter();
                narrations?.Load(chapter.narrations);
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
