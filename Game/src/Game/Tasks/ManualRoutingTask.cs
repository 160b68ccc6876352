/*
 * Builds its subtasks at activation from the live track layout. It finds a non-shunting path from
 * a manual signal at the train's track to the destination platform, then adds one step per switch
 * on that path and a signal step ahead of them. Activation does nothing when the train occupies
 * other than one track, no path exists, or the path starts at a non-manual signal; base.OnActivate
 * is then skipped. Saving keeps the train, the destination's platform connection and the narration
 * key.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
    public class ManualRoutingTask : Task
    {
        private readonly Train.Train train;
        private readonly IPlatformConnection destination;
        private readonly string narrationKey;

        public static ManualRoutingTask Create(Train.Train train, IPlatformConnection destination, string narrationKey)
        {
            
            return new ManualRoutingTask(train, destination, narrationKey);
        }
        
        private ManualRoutingTask(Train.Train train, IPlatformConnection destination, string narrationKey, string uuid = null) : base(uuid)
        {
            var description = new CachedLocalizedString(Context.Ctx.Deps.LocalizationController.TutorialTableReference, "task_manual_routing_text");
            SetDescription(description, train.ReportingNumber, destination.Platform.Station.LocalizedName, destination.Platform.StationNumber);
            this.train = train;
            this.destination = destination;
            this.narrationKey = narrationKey;
        }

        public override void OnActivate()
        {
            // Requires exactly one occupied Track, so Single below cannot throw and the starting
            // track is unambiguous.
            if (train.OccupiedNodes.OfType<Track>().Count() != 1)
                return;
            
            // Tries each semaphore at the ends of that track and keeps the first non-null path to
            // the destination's platform connection.
            Path path = train.OccupiedNodes.OfType<Track>().Single().EndPoints.OfType<Semaphore>()
                .Select(semaphore => Context.Ctx.Deps.Interlocking.GetPathFrom(semaphore, destination.PlatformConnection, shunting: false))
                .FirstOrDefault(ObjectUtils.NotNull);

            if (path == null)
            {
                Debug.LogWarning("There's no route to the destination.");
                return;
            }
            
            if (path.Origin.Type != Semaphore.SemaphoreType.Manual)
            {
                Debug.LogWarning("Signal is not manual for ManualRoutingTask");
                return;
            }
            
            var points = path.Route.ToList();
            // Only the narration key "route2" turns off the signal step's sub-signal flag.
            bool hasSubSignal = narrationKey != "route2";
            // Skips the first and last route points so that every switch at index i has neighbours
            // at i - 1 and i + 1; with five points, i runs from 1 to 3.
            for (int i = 1; i < points.Count - 1; i++)
            {
                if (points[i] is Switch pivot)
                {
                    // Each insert at index 0 pushes earlier ones back, so switches end up in
                    // reverse route order and the signal step, inserted last, comes before them.
                    InsertSubTask(0, new SetSwitchSubTask(pivot, points[i - 1] as Connection, points[i + 1] as Connection, narrationKey + "_switch", true));
                    // An already allocated start signal is released so the signal step starts from
                    // an unallocated signal; this runs only when the path contains a switch.
                    if (path.Origin.AllocationState == Node.State.Allocated)
                        Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(path.Origin);
                }
                    
            }
            // Narration keys are built from the given key, so "route1" gives "route1_switch" for
            // the switch steps and "route1_signal" here.
            InsertSubTask(0, new SignalChangeStateSubTask(path.Origin, Node.State.Allocated, narrationKey + "_signal", true, true, hasSubSignal));
            
            base.OnActivate();
        }

        public override SavedTaskState GetSavedState()
        {
            return new ManualRoutingTaskState(this);
        }
        
        /////////////////////////////////////
        /// Saving
        /////////////////////////////////////
        
        [Serializable]
        public class ManualRoutingTaskState : SavedTaskState
        {
            private readonly Train.Train.SavedTrainReference train;
            private readonly SavedNodeReference destination;
            private readonly string narrationKey;

            private ManualRoutingTaskState() { }
            
            public ManualRoutingTaskState(ManualRoutingTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.train);
                // The destination is saved by name through its platform connection node, and Load
                // casts the found node back to IPlatformConnection, which gives null if the node
                // is not one.
                destination = new SavedNodeNameReference(item.destination.PlatformConnection);
                narrationKey = item.narrationKey;
            }
            
            public override Task Load()
            {
                var item = new ManualRoutingTask(train.Load(), destination.GetNode() as IPlatformConnection, narrationKey, uuid);
                LoadBase(item);
                return item;
            }
        }
    }
}
