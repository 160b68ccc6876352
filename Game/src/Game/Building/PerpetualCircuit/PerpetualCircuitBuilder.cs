/*
 * Checks whether a perpetual circuit can go on the grid point under the cursor and builds it
 * there. EvaluateTopology caches the semaphore it finds, and CreateModelObject uses that cached
 * value, so an evaluation must run before each build.
 */
using Game.Board;
using Game.Placeables;
using Game.Railroad;

namespace Game.Building.PerpetualCircuit
{
    public class PerpetualCircuitBuilder : Placeable.PlaceableBuilder<PerpetualCircuit, BoardPerpetualCircuit, PerpetualCircuitItem>
    {
        private Railroad.Semaphore semaphore;

        protected override void EvaluateTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            base.EvaluateTopology(out canBuild, out buildingMessage);

            semaphore = GameBoard.GetObject<BoardSemaphore>(GridPoint)?.Semaphore;
            
            // A circuit needs a semaphore at the point that is not of the Manual type and has no
            // circuit yet. Once these checks pass, the verdict from the base class is overwritten.
            if (semaphore == null || semaphore.Type == Semaphore.SemaphoreType.Manual || GameBoard.GetObject<BoardPerpetualCircuit>(GridPoint) != null)
            {
                canBuild = false;
                buildingMessage = LsPointImpossible;
                return;
            }
            
            buildingMessage = null;
            canBuild = true;
        }

        protected override PerpetualCircuit CreateModelObject()
        {
            return new(semaphore);
        }

        protected override Placeables.Items.BuildablePlaceable<PerpetualCircuit> CreatePlaceable(PerpetualCircuit perpetualCircuit)
        {
            // The first argument is passed as null.
            return new PerpetualCircuitPlaceable(null, perpetualCircuit);
        }
    }
}
