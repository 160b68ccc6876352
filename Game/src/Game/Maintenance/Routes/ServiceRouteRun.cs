using System.Collections.Generic;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    /// <summary>
    /// Client-only state for one in-flight service-loco route execution.
    /// </summary>
    public class ServiceRouteRun
    {
        /// <summary>
        /// Source route of the leg being worked, by uuid; null when there is no route.
        /// </summary>
        public string SourceRouteUuid => Route?.Uuid;

        public ServiceRoute Route;
        public readonly Train.Train Loco;
        public readonly List<ResolvedStep> Steps;
        public int CurrentStepIndex;
        public readonly HashSet<Node> StartOccupancy;
        public bool Finished;
        public bool RouteRequestedForCurrentStep;

        /// <summary>Set when the player picks "reverse".</summary>
        public bool ReverseRequested;
        public Point ReverseFromHeadsTowards;

        /// <summary>Set when the player picks the sink-exit button.</summary>
        public bool SinkExitRequested;

        /// <summary>
        /// This throws when Steps is empty, because the clamped index 0 does not exist then.
        /// </summary>
        public ResolvedStep CurrentStep => Steps[CurrentStepIndex];
        /// <summary>
        /// This is true for an empty step list as well, because Steps.Count - 1 is -1.
        /// </summary>
        public bool OnLastStep => CurrentStepIndex >= Steps.Count - 1;

        /// <summary>
        /// The semaphore whose route choice was last auto-taken.
        /// </summary>
        public Semaphore PerpetualSkipTakenAt;

        /// <summary>
        /// True while the loco rests waiting for its frontier to become free.
        /// </summary>
        public bool AwaitingRestAtFrontier;

        public ServiceRouteRun(Train.Train loco, List<ResolvedStep> steps, int startStepIndex = 0)
        {
            Loco = loco;
            // Steps is copied, so later changes to the caller's list do not affect this run; a
            // null list gives an empty run.
            Steps = new List<ResolvedStep>();
            if (steps != null)
            {
                Steps.AddRange(steps);
            }
            // The start index is clamped into range, so it becomes 0 for an empty list. For
            // example, 7 with 3 steps gives 2.
            CurrentStepIndex = Mathf.Clamp(startStepIndex, 0, Mathf.Max(0, Steps.Count - 1));
            Finished = false;
            StartOccupancy = new HashSet<Node>();
            // Only capture StartOccupancy when starting at step 0; when resuming mid-route
            // the loco may already be far from step 0's destination.
            if (CurrentStepIndex == 0 && loco != null)
            {
                StartOccupancy.UnionWith(loco.OccupiedNodes);
            }
        }
    }
}
