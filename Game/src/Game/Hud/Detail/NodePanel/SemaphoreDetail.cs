/*
 * Passes a shown semaphore node to its three sub-views. The signaling and type views always
 * receive it. The route queue view is shown and filled only for auto semaphores, and hidden for
 * every other type. The cast assumes this panel is only given Semaphore nodes.
 */
using Game.Railroad;
using UnityEngine;

namespace Game.Hud.Detail.NodePanel
{
    public class SemaphoreDetail : NodeDetailPanel
    {
        [SerializeField] private SemaphoreSignalingDetail semaphoreSignalingDetail;
        [SerializeField] private SemaphoreTypeDetail semaphoreTypeDetail;
        [SerializeField] private SemaphoreQueueDetail semaphoreQueueDetailPanel;

        protected override void SetNode(Node node)
        {
            Semaphore semaphore = (Semaphore)node;
            semaphoreSignalingDetail.SetNode(semaphore);
            semaphoreTypeDetail.SetNode(semaphore);
            
            if (semaphore.Type == Semaphore.SemaphoreType.Auto)
            {
                semaphoreQueueDetailPanel.Show();
                semaphoreQueueDetailPanel.SetNode(semaphore);
            }
            else
            {
                semaphoreQueueDetailPanel.Hide();
            }
        }
    }
}
