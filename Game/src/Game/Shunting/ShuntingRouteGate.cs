/*
 * Rejects a null path and accepts any path for a null train. Otherwise it rejects the path if any
 * shunting-allocated node on its route refuses the train.
 */
using Game.Railroad;
using Game.Train;

namespace Game.Shunting
{
    public static class ShuntingRouteGate
    {
        public static bool IsAcceptableFor(Path path, Train.Train train)
        {
            if (path == null) return false;
            if (train == null) return true;
            foreach (var node in path.Route)
            {
                if (node.AllocationState == Railroad.Node.State.Shunting &&
                    !train.CanBeAcceptedOntoAllocation(node.AllocationState))
                    return false;
            }

            return true;
        }
    }
}
