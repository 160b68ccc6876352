/*
 * Builds auto-type semaphores. After the base build, when the level's scoring model is not
 * Economy, it attaches a new perpetual circuit to a semaphore that has none and places it through
 * the placeable controller.
 */
using Game.Building.PerpetualCircuit;
using Game.Level;
using Game.Railroad;

namespace Game.Building.Signal
{
    public class AutoSignalBuilder : AbstractSignalBuilder<AutoSignalItem>
    {
        protected override Railroad.Semaphore.SemaphoreType SemaphoreType => Railroad.Semaphore.SemaphoreType.Auto;

        protected override IModelObject Build()
        {
            var semaphore = (Semaphore)base.Build();
            // Skipped when the semaphore already has a circuit, so a second one is never added.
            if (semaphore.PerpetualCircuit == null &&
                Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
            {
                BuildPerpetualCircuit(semaphore);
            }

            return semaphore;
        }

        private void BuildPerpetualCircuit(Railroad.Semaphore semaphore)
        {
            var perpetualCircuit = new PerpetualCircuit.PerpetualCircuit(semaphore);
            var perpetualCircuitPlaceable =
                new PerpetualCircuitPlaceable(null, perpetualCircuit);
            Deps.PlaceableController.PlaceCoroutine(perpetualCircuitPlaceable, null);
        }
    }
}
