/*
 * Guides play on the Wakefield map by answering train events with hint narrations about delays,
 * wrong platforms, braking penalties, successful runs, waiting trains and run-through switches.
 * Activation adds the map task and sets normal speed. Each hint handler checks and sets its own
 * played flag, so each of those hints plays at most once; only the half-timetable note has no
 * flag. Whenever a hint plays, time is forced to normal and capped at speed 1, and the cap is
 * lifted when any narration stops or the chapter is destroyed. The flags and the waiting-train
 * counter are saved and restored so played hints stay silent after a load.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Tasks;
using Game.Train;
using UnityEngine;

namespace Game.Story.Tutorial
{
    public class WakefieldChapter : Chapter
    {
        private bool delayNarrationWasPlayed;
        private bool wrongPlatformNarrationWasPlayed;
        private bool breakingPenaltyNarrationWasPlayed;
        private bool trainSuccessNarrationWasPlayed;
        private bool trainWaitingNarrationWasPlayed;
        private bool trainRunThroughSwitchWasPlayed;
        /// <summary>
        /// Counts every TrainWaiting event, including ignored ones, so the waiting hint can only
        /// come from the second event on.
        /// </summary>
        private int orderOfWaitingTrain = 0;

        public override bool ShouldActivate => true;
        
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TrainWaiting += OnTrainWaiting;
            Ctx.Deps.EventManager.NarrationStopped += OnNarrationStopped;
            Ctx.Deps.EventManager.TrainStopped += OnTrainStopped;
            // Schedule-finished and run-through events arrive through the generic listener API as
            // object arrays, the others as typed delegates; OnDestroy removes both kinds.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.RunThrough, RunThroughSwitch);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TrainWaiting -= OnTrainWaiting;
            Ctx.Deps.EventManager.NarrationStopped -= OnNarrationStopped;
            Ctx.Deps.EventManager.TrainStopped -= OnTrainStopped;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.RunThrough, RunThroughSwitch);
            // Lifts any speed cap left by a hint that was still playing.
            SetTimeConstraint(false);
        }
        
        private void OnTrainScheduleFinished(object[] args)
        {
            // The first argument is the train; a null one is ignored.
            var train = (Train.Train)args[0];
            if (train == null)
            {
                return;
            }

            // Plays whenever a finished schedule leaves exactly two disposed trains in the
            // repository; no flag guards it.
            if (Ctx.Deps.TrainRepository.Trains.Count(t => t.Disposed) == 2)
            {
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_half"));
            }

            // A train that missed any visit time gets the delay hint, one that kept every visit
            // time gets the success hint; once a hint has played, later trains with that outcome
            // return early.
            if (!train.AllVisitsOnTime)
            {
                if (delayNarrationWasPlayed) return;
                delayNarrationWasPlayed = true;
                SetTimeConstraint(true);
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_delay"));
            }
            else
            {
                if (trainSuccessNarrationWasPlayed) return;
                trainSuccessNarrationWasPlayed = true;
                SetTimeConstraint(true);
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_train_success"));
            }
        }

        private void OnTrainStopped(Train.Train train, Game.Railroad.Node at)
        {
            if (train == null)
            {
                return;
            }

            if (train.StopReasons.Contains(StopReason.Station) && !wrongPlatformNarrationWasPlayed)
            {
                // The first connection among the nodes the train occupies is taken as where it
                // stopped.
                var firstConnection = train.OccupiedNodes?.OfType<Railroad.Connection>().FirstOrDefault();
                // A wrong platform means stopping on a connection assigned as a platform of the
                // station the train is due to visit next, but not the planned platform; the object
                // casts compare references rather than any overloaded equality.
                if (firstConnection is Railroad.IPlatformConnection { IsAssignedAsPlatform: true } platformConnection
                    && platformConnection.Platform.Station == train.NextStationVisit()?.Station
                    && (object)firstConnection != (object)train.NextStationVisit()?.Platform)
                {
                    wrongPlatformNarrationWasPlayed = true;
                    SetTimeConstraint(true);
                    Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_wrong_platform"));
                }
            }

            else if (train.StopReasons.Contains(StopReason.Semaphore) && !breakingPenaltyNarrationWasPlayed)
            {
                // A semaphore stop raises the braking hint only if the train was penalized; the
                // flag stays unset otherwise, so a later penalized stop can still play it.
                if (train.NoBrakingPenalization) return;
                breakingPenaltyNarrationWasPlayed = true;
                SetTimeConstraint(true);
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_braking_penalty"));
            }
        }

        private void OnTrainWaiting(Train.Train train)
        {
            // Counted before the null and on-board checks, so those events still advance it;
            // example: the first event makes 1 and returns, the second makes 2 and plays the hint
            // if the train is not on board.
            orderOfWaitingTrain += 1;
            if (train == null) return;
            if (train.OnBoard) return;
            if(trainWaitingNarrationWasPlayed || orderOfWaitingTrain < 2) return;
            trainWaitingNarrationWasPlayed = true;
            SetTimeConstraint(true);
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("timetable_train_waiting"));
        }
        
        private void RunThroughSwitch(object[] args)
        {
            if (trainRunThroughSwitchWasPlayed) return;
            trainRunThroughSwitchWasPlayed = true;
            SetTimeConstraint(true);
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("run_through_switch"));
        }

        /// <summary>
        /// True forces normal speed and caps it at 1; false removes the cap.
        /// </summary>
        private void SetTimeConstraint(bool hasToConstrain)
        {
            if (hasToConstrain)
            {
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 1;
            }
            else
            {
                Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            }
        }

        private void OnNarrationStopped(Narration narration)
        {
            // Any narration stopping, not only this chapter's hints, clears the cap.
            SetTimeConstraint(false);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Ctx.Deps.OverlayController.HideBlackoutOverlay(0.5f);
            Ctx.Deps.ActiveDetailPanel.Hide();
            // The map task is kept as lastTask.
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(PlayWakefieldMapTask.Create());
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }
        
        public override SavedChapterState GetSavedState() => new WakefieldChapterState(this);

        [Serializable]
        public class WakefieldChapterState : SavedChapterState
        {
            private bool delayNarrationWasPlayed;
            private bool wrongPlatformNarrationWasPlayed;
            private bool breakingPenaltyNarrationWasPlayed;
            private bool trainSuccessNarrationWasPlayed;
            private bool trainWaitingNarrationWasPlayed;
            private bool trainRunThroughSwitchWasPlayed;
            private int orderOfWaitingTrain;

            private WakefieldChapterState() { }
            
            public WakefieldChapterState(WakefieldChapter item):base(item)
            {
                delayNarrationWasPlayed = item.delayNarrationWasPlayed;
                wrongPlatformNarrationWasPlayed = item.wrongPlatformNarrationWasPlayed;
                breakingPenaltyNarrationWasPlayed = item.breakingPenaltyNarrationWasPlayed;
                trainSuccessNarrationWasPlayed = item.trainSuccessNarrationWasPlayed;
                trainWaitingNarrationWasPlayed = item.trainWaitingNarrationWasPlayed;
                trainRunThroughSwitchWasPlayed = item.trainRunThroughSwitchWasPlayed;
                orderOfWaitingTrain = item.orderOfWaitingTrain;
            }

            public override Chapter Load()
            {
                // The object initializer writes the saved flags and counter straight into the new
                // chapter before LoadBase.
                var chapter = new WakefieldChapter
                {
                    delayNarrationWasPlayed = delayNarrationWasPlayed,
                    wrongPlatformNarrationWasPlayed = wrongPlatformNarrationWasPlayed,
                    breakingPenaltyNarrationWasPlayed = breakingPenaltyNarrationWasPlayed,
                    trainSuccessNarrationWasPlayed = trainSuccessNarrationWasPlayed,
                    trainWaitingNarrationWasPlayed = trainWaitingNarrationWasPlayed,
                    trainRunThroughSwitchWasPlayed = trainRunThroughSwitchWasPlayed,
                    orderOfWaitingTrain = orderOfWaitingTrain
                };
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
