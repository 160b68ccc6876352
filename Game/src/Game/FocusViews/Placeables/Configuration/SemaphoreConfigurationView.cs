/*
 * Fills the semaphore configuration panel: the shared node panel receives the semaphore, and the
 * clear-queue section is shown only when the placeable enables it.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables.Configuration
{
    public class SemaphoreConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private NodeConfigurationView nodeConfigurationView;
        [SerializeField] private GameObject clearQueueContent;
        
        private SemaphoreConfigurationPlaceable semaphoreConfigurationPlaceable;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            semaphoreConfigurationPlaceable = (SemaphoreConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(semaphoreConfigurationPlaceable.Semaphore);
            clearQueueContent.SetActive(semaphoreConfigurationPlaceable.ClearQueueEnabled);
        }

        /// <summary>
        /// Bound to the clear-queue button; it forwards to the placeable, which clears the
        /// semaphore's auto-route queue.
        /// </summary>
        public void ClearQueueClicked()
        {
            semaphoreConfigurationPlaceable.ClearQueue();
        }
    }
}
