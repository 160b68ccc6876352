/*
 * Tutorial task with one subtask that watches a sensor work for a given number of trains and stop
 * reason. On activation it sets every given station to accept automatically and assigns each
 * semaphore the track at the same index as its perpetual auto-route target. It then clears the
 * stopped flag and the time speed constraint, and calls TimeZero. This task saves no state of its
 * own.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks {
    public class WatchSensorWorkingTask : Task {
        private readonly List<Station> stations;
        private readonly List<Semaphore> semaphores;
        private readonly List<Track> perpetualAutoRouteToTracks;

        public override bool SkipAble => false;

        public static WatchSensorWorkingTask Create(int numOfTrainOnBoard, StopReason trainsStopReason,
            List<Station> stations, List<Semaphore> semaphores = null, List<Track> perpetualAutoRouteToTracks = null) {
            var task = new WatchSensorWorkingTask(stations, semaphores, perpetualAutoRouteToTracks);
            task.AddSubTask(new WatchSensorWorkingSubtask(numOfTrainOnBoard, trainsStopReason));
            return task;
        }

        private WatchSensorWorkingTask(List<Station> stations, List<Semaphore> semaphores = null,
            List<Track> perpetualAutoRouteToTracks = null, string uuid = null) : base(uuid) {
            this.stations = stations;
            this.semaphores = semaphores;
            this.perpetualAutoRouteToTracks = perpetualAutoRouteToTracks;
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_watch_sensor_working"));
        }

        public override void OnActivate() {
            base.OnActivate();
            // stations must not be null, since it is iterated without a check.
            foreach (var station in stations) {
                station.AutoAccept = true;
            }
            // Pairing happens only when both lists are given; the track list must be at least as
            // long as the semaphore list, e.g. two semaphores take tracks at indexes 0 and 1.
            if(semaphores != null && perpetualAutoRouteToTracks != null) {
                for (var i = 0; i < semaphores.Count; i++) {
                    semaphores[i].PerpetualAutoRouteTo = perpetualAutoRouteToTracks[i];
                }
            }

            // Time is set up only after the stations and signals are configured.
            Ctx.Deps.GameControllers.TimeController.Stopped = false;
            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            Ctx.Deps.GameControllers.TimeController.TimeZero();
        }

        public override SavedTaskState GetSavedState() {
            return null;
        }
    }
}
