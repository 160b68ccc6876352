/*
 * Builds a tutorial task in which the player earns a given amount of money, opens the shop for a
 * station, buys a platform there and closes the build menu. The constructor subscribes to
 * PlatformBought right away, so purchases are handled even before activation, and OnDestroy
 * unsubscribes. The goal is fulfilled when a platform is bought at the target station, or when a
 * fixed-update poll finds the station Active. Buying the first platform of a different station
 * while the target is still inactive fails it. Saved state stores a station reference that Load
 * resolves back to a Station.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UIElements;
using UnityEngine;
using Newtonsoft.Json;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks {
    public class UnlockNewStationTask : Task {
        private readonly Station stationToUnlock;

        public static UnlockNewStationTask Create(Station stationToUnlock, int moneyToGet) {
            var task = new UnlockNewStationTask(stationToUnlock);
            task.AddSubTask(new GetMoneySubTask(moneyToGet, "get_money", true));
            task.AddSubTask(new ClickShopButtonSubTask(stationToUnlock, "open_shop"));
            task.AddSubTask(new ClickBuyPlatformButtonSubTask(stationToUnlock));
            task.AddSubTask(new CloseBuildMenuSubTask());
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private UnlockNewStationTask(Station stationToUnlock, string uuid = null) : base(uuid) {
            SetDescription(new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_unlock_new_station"));
            this.stationToUnlock = stationToUnlock;
            Ctx.Deps.EventManager.PlatformBought += OnPlatformBought;
        }

        public override void OnDestroy() {
            base.OnDestroy();
            Ctx.Deps.EventManager.PlatformBought -= OnPlatformBought;
        }

        public override void OnFixedUpdate() {
            base.OnFixedUpdate();
            // Polling fulfils the goal whenever the station is active, even if no PlatformBought
            // event reached the handler below.
            if (stationToUnlock.Active) {
                OnPrincipalGoalFulfilled();
            }
        }

        private void OnPlatformBought(Track platform) {
            // Purchases of tracks not assigned as platforms are ignored.
            if (!platform.IsAssignedAsPlatform) {
                return;
            }
            // The target's activity is read from the repository by name. Example: target inactive,
            // the player buys a platform at another station and that station now has exactly one
            // active track, so this was its first platform; the task fails and returns before the
            // match check below.
            if (!Ctx.Deps.StationRepository.GetStationByName(stationToUnlock.Name).Active) {
                if (platform.Platform.Station.Tracks.Values.Count(track => track.Active) == 1 && 
                    platform.Platform.Station != stationToUnlock) {
                    OnPrincipalGoalFailed();
                    return;
                }
            }

            // Reference comparison with the stored station object.
            if (platform.Platform.Station == stationToUnlock) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState() {
            return new UnlockNewStationTaskState(this);
        }

        [Serializable]
        public class UnlockNewStationTaskState : SavedTaskState {
            private SavedStationReference stationToUnlock;

            private UnlockNewStationTaskState() { }

            public UnlockNewStationTaskState(UnlockNewStationTask item) : base(item) {
                stationToUnlock = new SavedStationReference(item.stationToUnlock);
            }

            public override Task Load() {
                // The saved reference is resolved back to a live Station before the task is
                // rebuilt.
                var task = new UnlockNewStationTask(stationToUnlock?.Load(), uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
