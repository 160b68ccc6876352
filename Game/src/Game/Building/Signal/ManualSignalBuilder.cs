/*
 * Places manual-type semaphores; all placement logic comes from the base builder.
 */
using Game.Railroad;

namespace Game.Building.Signal
{
    public class ManualSignalBuilder : AbstractSignalBuilder<ManualSignalItem>
    {
        protected override Railroad.Semaphore.SemaphoreType SemaphoreType => Railroad.Semaphore.SemaphoreType.Manual;
    }
}
