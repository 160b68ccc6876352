/*
 * Focus-view placeable for a Semaphore. It names the semaphore configuration prefab and offers
 * clearing of the auto-route queue. It reports that option as enabled only for semaphores of type
 * Auto.
 */
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.FocusViews.Placeables.Configuration
{
    public class SemaphoreConfigurationPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable
    {
        public override bool UsingCanvas => true;

        public Semaphore Semaphore { get; }

        public bool ClearQueueEnabled => Semaphore.Type == Semaphore.SemaphoreType.Auto;

        public SemaphoreConfigurationPlaceable(Semaphore semaphore) : base("Assets/Prefabs/Placeables/Focus Views/Semaphore Configuration View.prefab")
        {
            Semaphore = semaphore;
        }

        public void ClearQueue()
        {
            Semaphore.ClearAutoRouteQueue();
        }
    }
}
