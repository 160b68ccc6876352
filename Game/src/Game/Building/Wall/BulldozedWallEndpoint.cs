/*
 * Wall endpoint for bulldozing; its topology check always allows modification with no message, and
 * it runs once in the constructor.
 */
using Game.Board.Build;

namespace Game.Building.Wall
{
    public class BulldozedWallEndpoint : WallEndpoint
    {
        public BulldozedWallEndpoint(GridCell gridCell) : base(gridCell)
        {
            EvaluateTopology();
        }

        protected override void EvaluateTopology()
        {
            IsModificationPossibleByTopology = true;
            topologyMessage = null;
        }
    }
}
