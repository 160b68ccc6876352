/*
 * A reusable narration that plays at most once per wave after a TrainAlmostTimedOutChapter has
 * been the story's active chapter, provided every train waiting at the tracked stations has stood
 * still for less than three quarters of the level's train-enter timeout. OnFixedUpdateCall arms it
 * by polling the active chapter, ShouldActivate checks the waiting times, and OnActivate disarms
 * it and marks the wave. OnWaveStarted, run at registration and on wave starts once subscribed,
 * clears that mark and adds newly active stations to the tracked list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Story.Tutorial;

namespace Game.Story.Tutorial.WavesOfChaosChapters
{
    public class NoTrainsInTimeoutRiskChapter : NarrativeChapter
    {
        private bool wasPlayedInThisWave;
        private bool shouldActivate;
        private readonly List<Station> stations = new();
        private readonly MultipleChapterNarrations narrations = new();
        private readonly TimeSpan timeToTrigger;

        /// <summary>
        /// No tracked stations, or stations without waiting trains, pass this check because All is
        /// true on an empty sequence.
        /// </summary>
        public override bool ShouldActivate =>
            !wasPlayedInThisWave && shouldActivate && !PlayerSettings.HasMutedRushNarrations() &&
            stations.All(station => station.WaitingTrains.All(train =>
                Ctx.Deps.GameControllers.TimeController.CurrentTime - train.NotMovingSince < timeToTrigger));

        public override bool Reusable => true;

        public NoTrainsInTimeoutRiskChapter()
        {
            narrations
                .WithNarration("no_trains_in_risk1_woc")
                .WithNarration("no_trains_in_risk2_woc")
                .WithNarration("no_trains_in_risk3_woc")
                .WithNarration("no_trains_in_risk4_woc");
            
            // Value throws if the level defines no enter timeout, so the chapter needs a level
            // that has one.
            var originalTimeout = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value;
            // Integer tick arithmetic keeps three quarters of the timeout; example: an 8 minute
            // timeout gives 8 minus 2, a 6 minute threshold.
            timeToTrigger = new TimeSpan(originalTimeout.Ticks - originalTimeout.Ticks / 4);
        }

        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.OnWaveStarted += OnWaveStarted;
        }

        public override void OnFixedUpdateCall()
        {
            // Once armed, both the polling and the base fixed update are skipped until OnActivate
            // disarms the chapter.
            if (shouldActivate) return;

            base.OnFixedUpdateCall();
            
            if (Ctx.Deps.StoryController.ActiveChapter is TrainAlmostTimedOutChapter) shouldActivate = true;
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
            // Seeds the station list and clears the wave mark at registration, before the
            // wave-start subscription exists.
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
                // Stations are only added, each at most once, and never removed.
                if (station.Active && !stations.Contains(station)) stations.Add(station);
            });
        }

        public override SavedChapterState GetSavedState() => new NoTrainsInTimeoutRiskChapterState(this);
        
        [Serializable]
        public class NoTrainsInTimeoutRiskChapterState : SavedNarrativeChapterState
        {
            private readonly MultipleChapterNarrations.SavedMultipleChapterNarrationsState narrations;
            private NoTrainsInTimeoutRiskChapterState() {}
            
            public NoTrainsInTimeoutRiskChapterState(NoTrainsInTimeoutRiskChapter item) : base(item)
            {
                narrations = new MultipleChapterNarrations.SavedMultipleChapterNarrationsState(item.narrations);
            }

            public override Chapter Load()
            {
                // The constructor reads the level timeout again; only the narration rotation comes
                // from the saved state.
                var chapter = new NoTrainsInTimeoutRiskChapter();
                narrations?.Load(chapter.narrations);
                LoadBase(chapter);

                return chapter;   
            }
        }
    }
    
}
