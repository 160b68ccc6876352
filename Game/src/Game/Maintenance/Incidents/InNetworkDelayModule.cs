using System;
using System.Collections.Generic;
using System.Linq;
using Game.Configuration;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.PanelControllers;
using Game.Railroad;
using Game.Train;
using Multiplayer.Commands.Game;
using UnityEngine;

namespace Game.Maintenance.Incidents
{
    using Train = Game.Train.Train;

    /// <summary>
    /// Late-arrivals incident. An eligible train (preferring one that is dwelling at a station) is ordered to hold
    /// for a sampled number of seconds via a <c>TrainDelayCommand</c>; once the hold's release instant has passed,
    /// a <c>TrainDelayReleaseCommand</c> releases it and reports the game time the hold cost.
    /// </summary>
    public class InNetworkDelayModule : IIncidentModule
    {
        /// <summary>
        /// One pending hold we must release. Kept in memory only.
        /// </summary>
        public class ActiveHold
        {
            /// <summary>The held train.</summary>
            public Train Train;
            /// <summary>Release instant in game time — checked every tick from <see cref="TickResolution"/>.</summary>
            public TimeSpan ReleaseAt;
            /// <summary>Game time when the hold was applied.</summary>
            public TimeSpan AppliedAtGameTime;
        }

        /// <summary>
        /// Holds live only in this list, so they must be re-registered through RestoreHold after a
        /// load or they will never be released.
        /// </summary>
        private readonly List<ActiveHold> activeHolds = new();
        /// <summary>
        /// Keyed by train Uuid, so each train has at most one tracked delay panel and a second
        /// ShowDelayPanel replaces the first.
        /// </summary>
        private readonly Dictionary<string, InfoPanelModel> activePanels = new();

        public RandomIncidentTypes Type => RandomIncidentTypes.LateArrivals;

        public bool CanFire()
        {
            return AnyEligible();
        }

        public void Fire(IncidentFireContext ctx)
        {
            List<Train> candidates = CollectEligible();
            if (candidates.Count == 0)
            {
                return;
            }

            // Prefer trains dwelling at a station; fall back to any candidate.
            List<Train> dwell = candidates.Where(t => t.StopReasons.Contains(StopReason.Station)).ToList();
            bool hasDwell = dwell.Count > 0;
            List<Train> list = hasDwell ? dwell : candidates;
            // Sorting by Uuid with ordinal comparison removes any dependence on spawn-list order,
            // so the same seeded generator picks the same train wherever it runs.
            list.Sort((a, b) => string.CompareOrdinal(a.Uuid, b.Uuid));
            // One generator serves both the train pick and the hold length, so the two draws must
            // stay in this order to reproduce the same incident.
            System.Random rng = ctx.NewRandom();
            Train chosen = list[rng.Next(list.Count)];

            float extra = RollHoldSeconds(rng);

            // The hold is only requested here; nothing is added to activeHolds, so registration
            // must happen where the command is applied.
            Ctx.Deps.CommandController.SendCommand(new TrainDelayCommand
            {
                AffectedTrain = chosen,
                HoldSeconds = extra,
                Kind = hasDwell ? InNetworkDelayKind.MidStop : InNetworkDelayKind.MidRoute
            });
        }

        /// <summary>
        /// Each frame: release any hold whose release instant has elapsed, reporting the game time spent in the hold.
        /// Cheap when there are no holds.
        /// </summary>
        public void TickResolution(TimeSpan now)
        {
            // Early exit keeps the per-frame cost at zero when nothing is held.
            if (activeHolds.Count == 0)
            {
                return;
            }

            // Walking backwards lets RemoveAt run inside the loop without skipping the next entry.
            for (int i = activeHolds.Count - 1; i >= 0; i--)
            {
                ActiveHold hold = activeHolds[i];
                // Entries for removed trains are dropped silently, with no release command,
                // because there is no train left to release.
                if (hold.Train == null || hold.Train.Disposed)
                {
                    activeHolds.RemoveAt(i);
                    continue;
                }

                if (now >= hold.ReleaseAt)
                {
                    // The entry is removed before the command is sent, so a train is released at
                    // most once even if the command handler calls back into this module.
                    activeHolds.RemoveAt(i);

                    // The cost is measured against the game clock rather than the release instant;
                    // if the clock is unavailable this yields zero. Example: applied at 10:00,
                    // clock at 10:03 gives a delay of 3 minutes.
                    TimeSpan gameDelay = (Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? hold.AppliedAtGameTime) - hold.AppliedAtGameTime;
                    // A clock earlier than the applied instant, for example after a restore, is
                    // clamped so no negative delay is charged.
                    if (gameDelay < TimeSpan.Zero)
                    {
                        gameDelay = TimeSpan.Zero;
                    }

                    Ctx.Deps.CommandController.SendCommand(new TrainDelayReleaseCommand
                    {
                        AffectedTrain = hold.Train,
                        IncidentGameDelay = gameDelay
                    });
                }
            }
        }

        public IReadOnlyList<ActiveHold> ActiveHolds => activeHolds;

        /// <summary>
        /// Register a hold starting at the current game time and lasting <paramref name="holdSeconds"/>.
        /// </summary>
        public void RegisterHold(Train train, float holdSeconds)
        {
            // With no clock the hold starts at zero game time; negative lengths are clamped to
            // zero, so such a hold is released on the next tick.
            TimeSpan start = Ctx.Deps.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;
            RestoreHold(train, start + TimeSpan.FromSeconds(Math.Max(0f, holdSeconds)), start);
        }

        /// <summary>
        /// Register a hold with an explicit release instant and applied instant, replacing any existing hold for the train.
        /// </summary>
        public void RestoreHold(Train train, TimeSpan releaseAt, TimeSpan appliedAtGameTime)
        {
            if (train == null)
            {
                return;
            }

            // Dropping the old entry first keeps at most one hold per train, matched by reference.
            ForgetHold(train);
            activeHolds.Add(new ActiveHold
            {
                Train = train,
                ReleaseAt = releaseAt,
                AppliedAtGameTime = appliedAtGameTime
            });
        }

        /// <summary>
        /// Drop any active-hold entry for <paramref name="train"/> without issuing a release.
        /// </summary>
        public void ForgetHold(Train train)
        {
            for (int i = activeHolds.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(activeHolds[i].Train, train))
                {
                    activeHolds.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Show a single "TrainDelay" panel for the affected train, anchored on the train and lasting until the
        /// release instant. The panel's Select action takes the player to that train.
        /// </summary>
        public void ShowDelayPanel(Train train, TimeSpan releaseAt)
        {
            if (train == null)
            {
                return;
            }

            // The old panel is removed without a cleared notice, unlike RemoveDelayPanel.
            RemoveDelayPanelInternal(train);
            InfoPanelModel panel = IncidentNotifier.ShowActive(
                IncidentStrings.DelayTitle(),
                IncidentStrings.TrainDelayedBody(train.ReportingNumber),
                releaseAt,
                TrainFocus(train),
                null,
                InfoPanelModel.PanelLocation.Preferred,
                null,
                () => SelectTrain(train));
            if (panel != null)
            {
                activePanels[train.Uuid] = panel;
            }
        }

        /// <summary>
        /// Select action of a delay panel: show the train's bottom bar. A disposed train is a quiet no-op.
        /// </summary>
        private static void SelectTrain(Train train)
        {
            if (train == null || train.Disposed)
            {
                return;
            }
            IBottomBarController controller = Ctx.Deps?.UI?.BottomBarController;
            if (controller == null)
            {
                return;
            }
            controller.ShowBottomBar(new TrainBottomBarPlaceable(train));
        }

        // ---- Panel lifecycle ----------------------------------------------------

        /// <summary>
        /// Remove the panel shown for <paramref name="train"/> and show a short-lived "cleared" notice;
        /// no-op when no panel is tracked for that train.
        /// </summary>
        public void RemoveDelayPanel(Train train)
        {
            if (train == null)
            {
                return;
            }

            // When no panel is tracked, no cleared notice is shown either.
            if (activePanels.TryGetValue(train.Uuid, out InfoPanelModel model))
            {
                activePanels.Remove(train.Uuid);
                IncidentNotifier.ShowCleared(model, IncidentStrings.TrainDelayCleared(train.ReportingNumber));
            }
        }

        /// <summary>
        /// Remove every tracked delay panel and forget the table.
        /// </summary>
        public void ClearPanels()
        {
            IInfoPanelsController panels = Ctx.Deps?.UI?.InfoPanelsController;
            if (panels != null)
            {
                foreach (InfoPanelModel model in activePanels.Values)
                {
                    if (model != null)
                    {
                        panels.RemoveInfoPanel(model);
                    }
                }
            }
            // The table is cleared even when the panels controller is missing, so those panels are
            // no longer tracked.
            activePanels.Clear();
        }

        private void RemoveDelayPanelInternal(Train train)
        {
            if (activePanels.TryGetValue(train.Uuid, out InfoPanelModel model))
            {
                activePanels.Remove(train.Uuid);
                IInfoPanelsController panels = Ctx.Deps?.UI?.InfoPanelsController;
                if (panels != null && model != null)
                {
                    panels.RemoveInfoPanel(model);
                }
            }
        }

        private static Bounds? TrainFocus(Train train)
        {
            List<Node> occupied = train.OccupiedNodes;
            if (occupied == null || occupied.Count == 0)
            {
                return null;
            }

            // Only the first occupied node anchors the panel; if it has no board node the panel
            // gets no focus bounds.
            BoardNode head = occupied[0]?.BoardNode;
            return head != null ? head.GetBounds() : null;
        }

        private static float RollHoldSeconds(System.Random random)
        {
            DelaysBalanceProfile profile = Ctx.Deps.DelaysBalance;
            if (profile != null)
            {
                return profile.SampleLateArrivalDelaySeconds(random);
            }

            // Used when no delay balance profile is loaded.
            return 120f;
        }

        // ---- selection ---------------------------------------------------------

        private static bool AnyEligible()
        {
            List<Train> live = Ctx.Deps.GameControllers?.TrainSpawnController?.TrainsOnBoard;
            if (live == null)
            {
                return false;
            }

            for (int i = 0; i < live.Count; i++)
            {
                if (IsEligible(live[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private static List<Train> CollectEligible()
        {
            List<Train> eligible = new();
            List<Train> live = Ctx.Deps.GameControllers?.TrainSpawnController?.TrainsOnBoard;
            if (live == null)
            {
                return eligible;
            }

            for (int i = 0; i < live.Count; i++)
            {
                Train train = live[i];
                if (IsEligible(train))
                {
                    eligible.Add(train);
                }
            }

            return eligible;
        }

        private static bool IsEligible(Train train)
        {
            if (train == null)
            {
                return false;
            }

            if (train.Disposed)
            {
                return false;
            }

            if (train.IsServiceLoco)
            {
                return false;
            }

            if (train.IsBrokenDown)
            {
                return false;
            }

            if (train.UnderTow)
            {
                return false;
            }

            // Already stopped by an incident → don't stack.
            if (train.StopReasons.Contains(StopReason.Incident))
            {
                return false;
            }

            return true;
        }
    }
}
