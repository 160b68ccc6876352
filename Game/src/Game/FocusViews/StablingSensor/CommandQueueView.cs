/*
 * Places the command placeables of a CommandQueuePlaceable under commandQueueHolder one at a time,
 * awaiting each placement. Each Refresh stops coroutines, bumps replicationRun and starts a new
 * ReplicateCommands run. The run number and the in-progress flag let a run that resumes after an
 * await notice it has been replaced or the view destroyed, and stop there.
 */
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using System.Threading.Tasks;
using UnityEngine;
using Utils;

namespace Game.FocusViews.StablingSensor
{
    public class CommandQueueView : BoardPlaceable
    {
        [SerializeField] private GameObject commandQueueHolder;

        private bool commandReplicationInProgress;
        private int replicationRun;
        private CommandQueuePlaceable trainCommandQueuePlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            this.trainCommandQueuePlaceable = (CommandQueuePlaceable)placeable;
        }
        
        public override void Refresh()
        {
            base.Refresh();
            // The counter bump below makes any earlier ReplicateCommands that resumes after an
            // await see itself as stale.
            this.StopAllCoroutines();
            this.commandReplicationInProgress = false;
            this.replicationRun++;
            this.StartCoroutine(this.ReplicateCommands().AsIEnumerator());
        }
        
        public override void Destroy()
        {
            this.StopAllCoroutines();
            this.commandReplicationInProgress = false;
            base.Destroy();
        }

        private async Task ReplicateCommands()
        {
            // Refresh and Destroy clear this flag, so it only blocks a second start while a run is
            // active.
            if(this.commandReplicationInProgress)
                return;
            this.commandReplicationInProgress = true;
            var run = this.replicationRun;
            // Previous children are removed so the queue is rebuilt from scratch.
            if (this.commandQueueHolder.transform.childCount > 0)
            {
                this.commandQueueHolder.transform.DestroyChildren();
            }

            for (var i = 0; i < this.trainCommandQueuePlaceable.CommandPlaceables.Count; i++)
            {
                // Stops between awaits once the flag is cleared by Destroy or a newer run was
                // started by Refresh, so placement does not continue for a replaced or destroyed view.
                if (!this.commandReplicationInProgress || run != this.replicationRun)
                    return;
                await Ctx.Deps.PlaceableController.PlaceTask(this.trainCommandQueuePlaceable.CommandPlaceables[i],
                    Vector3.zero, this.commandQueueHolder);
            }
            // Only the current run clears the flag, so a stale run finishing late cannot clear a
            // newer run's flag.
            if (run == this.replicationRun)
                this.commandReplicationInProgress = false;
        }
    }
}
