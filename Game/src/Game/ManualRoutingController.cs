/*
 * Lets the player reserve and release routes between semaphores by hand. Allocating walks a
 * semaphore's path to the next semaphore and marks nodes Allocated through MakeAllocation until a
 * node refuses, then draws a path decoration. Deallocating walks the same path back to Free.
 * IsSafePathToNextSemaphore and GetPreviewRoute inspect that path without changing node state, to
 * report the first blocking node or build a preview Path. RoutingConstraint, when set, limits
 * which semaphores may be allocated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using Game.Railroad;

namespace Game
{
    public class ManualRoutingController : AbstractController
    {
        public Predicate<Semaphore> RoutingConstraint { get; set; }
        
        public void AllocateSemaphore(Semaphore semaphore)
        {
            // A null constraint lets every semaphore through; a constraint returning false makes
            // the call do nothing.
            if (RoutingConstraint != null && !RoutingConstraint(semaphore))
                return;
            
            if (!semaphore.IsActing || !semaphore.Active)
                return;

            if (semaphore.Rear == null || semaphore.Front == null)
            {
                return;
            }

            Node.State oldState = semaphore.AllocationState;
            // Only Free or Allocated semaphores proceed, and an already Allocated one walks its
            // path again. Any other state is ignored.
            if (oldState == Node.State.Free || oldState == Node.State.Allocated)
            {
                semaphore.AllocationState = Node.State.Allocated;
                AllocateNewSemaphore(semaphore);
            }
        }

        public void DeallocateSemaphore(Semaphore semaphore)
        {
            if (!semaphore.IsActing || !semaphore.Active)
                return;

            semaphore.AllocationState = Node.State.Free;
            DeallocatePath(semaphore);
        }

        private void AllocateNewSemaphore(Semaphore semaphore)
        {
            Node previous = null;
            
            foreach (var node in semaphore.PathToNextSemaphore())
            {
                if (!MakeAllocation(node, previous, Node.State.Allocated))
                {
                    break;
                }
                previous = node;
            }
            
            // The decoration uses the whole path, even when the allocation loop stopped partway.
            Ctx.Deps.GameBoard.CreatePathDecoration(semaphore.PathToNextSemaphore());
        }

        public bool IsSafePathToNextSemaphore(Semaphore from, out Node pointOfFailure)
        {
            // TrackEnd nodes are dropped so each node is compared with the nearest real
            // predecessor. An empty or one-node list skips the loop and returns true with a null
            // pointOfFailure.
            List<Node> path = from.PathToNextSemaphore().FindAll(node => node is not TrackEnd);

            pointOfFailure = null;
            for (int i = 1; i < path.Count; i++)
            {
                if (!path[i].CanEnter(path[i - 1], false, false))
                {
                    pointOfFailure = path[i];
                    return false;
                }
                
                if (path[i] is Switch { Crossing: false } @switch)
                {
                    // A non-crossing switch entered from a Track must list that track's
                    // PlatformConnection among its Connected nodes; otherwise the switch is
                    // reported.
                    if (path[i - 1] is Track track && !@switch.Connected.Any(connection => connection.Equals(track.PlatformConnection)))
                    {
                        pointOfFailure = @switch;
                        return false;
                    }
                }
            }
            return true;
        }

        public new void Clear()
        {
        }

        private void DeallocatePath(Semaphore semaphore)
        {
            Node previous = null;
            foreach (var node in semaphore.PathToNextSemaphore())
            {
                if (!MakeAllocation(node, previous, Node.State.Free))
                {
                    break;
                }
                previous = node;
            }
        }

        private static bool MakeAllocation(Node node, Node previous, Node.State newState)
        {
            // A node in any state other than Free or Allocated stops the walk, except an
            // AutoBlock, which is overwritten whatever its state.
            if (node.AllocationState != Node.State.Free && node.AllocationState != Node.State.Allocated && node is not AutoBlock) return false;
            if (node is Semaphore semaphore && previous != null)
            {
                // A semaphore on the path that does not act from the previous node's side loses
                // IsActing while allocating and regains it while freeing. Its board node is
                // redrawn to match.
                if (!semaphore.IsActingFrom(previous as Connection))
                {
                    semaphore.IsActing = newState != Node.State.Allocated;
                    semaphore.BoardNode.Refresh();
                }
            }
            // A non-crossing switch not set toward the previous node stops the walk. That switch
            // and every later node keep their old state.
            if (node is Switch @switch && previous != null && !@switch.Crossing && !@switch.Connected.Contains(previous)) return false;
            node.AllocationState = newState;
            return true;
        }

        /// <summary>
        /// Collects the path up to the first switch not set toward the previous node. It returns a
        /// path to the last connection in that list, or null if there is none.
        /// </summary>
        public Path GetPreviewRoute(Semaphore semaphore)
        {
            List<Node> nodesToAllocate = new List<Node>();

            Node previous = null;
            foreach (var node in semaphore.PathToNextSemaphore())
            {
                if (previous != null)
                {
                    // Unlike MakeAllocation, this check ignores node state, so the preview can
                    // cover nodes that a real allocation would stop at.
                    if (node is Switch @switch && !@switch.Connected.Contains(previous))
                    {
                        break;
                    }
                }
                nodesToAllocate.Add(node);
                previous = node;
            }
            
            Path nextPath = null;

            // Walking backwards, the first connection found is the highest-index one, which is
            // the one kept.
            for (int i = nodesToAllocate.Count - 1; i >= 0; i--)
            {
                if (nodesToAllocate[i] is Connection destinationConnection)
                {
                    nextPath = new Path(semaphore, destinationConnection, nodesToAllocate, null);
                    break;
                }
            }

            return nextPath;
        }

        public void DeallocateAllocatedManualSemaphores(IEnumerable<Semaphore> semaphoresToChooseFrom)
        {
            // Picks only Manual semaphores that are currently Allocated. Each release goes through
            // the shared controller from Ctx, not through this instance.
            semaphoresToChooseFrom.Where(s =>
                            s.Type == Semaphore.SemaphoreType.Manual &&
                            s.AllocationState == Node.State.Allocated)
                .ForEach(s => { Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(s); });
        }
    }
}
