/*
 * Lists an auto semaphore's queued routes as RouteItem rows under QueueContent and lets the player
 * clear the queue. SetNode builds the rows once. After that, each UI update compares the queue
 * with a snapshot of what is on screen and rebuilds only when the sequences differ, refreshing the
 * clear button's interactable state at the same time.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Detail.NodePanel
{
    public class SemaphoreQueueDetail : AbstractUiView
    {
        public RouteItem RouteItemPrefab;
        public Button ClearQueueButton;
        public GameObject QueueContent;
        
        public TextMeshProUGUI NotResearchedQueueText;

        private Semaphore semaphore;

        /// <summary>
        /// Snapshot of the queue as last rendered. SequenceEqual against it detects reorders as
        /// well as additions and removals.
        /// </summary>
        private readonly List<Connection> displayedConnections = new List<Connection>();

        public void SetNode(Node node)
        {
            semaphore = (Semaphore)node;
            ClearQueueButton.interactable = semaphore.AutoRouteQueue.Count > 0;
            RecreateEntries();
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (semaphore == null)
                return;

            if (NotResearchedQueueText.isActiveAndEnabled)
                NotResearchedQueueText.gameObject.SetActive(false);
            
            if (displayedConnections.SequenceEqual(semaphore.AutoRouteQueue))
                return;
            
            ClearQueueButton.interactable = semaphore.AutoRouteQueue.Count > 0;
            RecreateEntries();
        }

        private void RecreateEntries()
        {
            // Every row gets the same single-item flag, together with a running ordinal that
            // starts at 0.
            bool singleItem = semaphore.AutoRouteQueue.Count() == 1;
            var enumerator = semaphore.AutoRouteQueue.GetEnumerator();

            var counter = 0;
            // Existing rows are reused in order and re-initialized, and the not-researched text
            // child is skipped. Extra rows are destroyed and missing ones are instantiated. For
            // example, with 3 rows and a 5-entry queue, the 3 rows are kept and 2 are added with
            // ordinals 3 and 4.
            foreach (Transform child in QueueContent.transform)
            {
                if (child.gameObject == NotResearchedQueueText.gameObject) continue;
                
                if (!enumerator.MoveNext())
                {
                    Destroy(child.gameObject);
                    continue;
                }

                child.GetComponent<RouteItem>().Init(semaphore, enumerator.Current, counter++, singleItem);
            }

            while (enumerator.MoveNext())
                NewItem(enumerator.Current, counter++, singleItem);

            displayedConnections.Clear();
            displayedConnections.AddRange(semaphore.AutoRouteQueue);

            enumerator.Dispose();
        }


        private void NewItem(Connection connection, int ordinal, bool singleItem)
        {
            Instantiate(RouteItemPrefab, QueueContent.transform, false)
                .Init(semaphore, connection, ordinal, singleItem);
        }

        public void ClearQueueClicked()
        {
            // The rows are updated on the next UI update, when the emptied queue no longer matches
            // the snapshot.
            semaphore?.ClearAutoRouteQueue();
        }
    }
}
