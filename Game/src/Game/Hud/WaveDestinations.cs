/*
 * Shows one WaveDestination per schedule entry of the displayed contract. Existing WaveDestination
 * children under the holder are filled first, in hierarchy order. Children left over are
 * deactivated, and extra entries get pooled instances from the prefab. Clear returns every tracked
 * destination to the pool and drops the contract.
 */
using System.Collections.Generic;
using Game.Contract;
using Game.Schedule;
using UnityEngine;

namespace Game.Hud {
    public class WaveDestinations : MonoBehaviour {
        [SerializeField]
        private WaveDestination waveDestinationPrefab;
        [SerializeField]
        private RectTransform waveDestinationHolder;

        private Contract.Contract displayedContract;
        private readonly List<WaveDestination> waveDestinationList = new List<WaveDestination>();

        public void DisplayContract(Contract.Contract contract) {
            displayedContract = contract;
            RecreateDestinations();
        }

        private void RecreateDestinations() {
            if (displayedContract == null) {
                return;
            }

            // Only the tracking list is reset; existing children are reused below.
            waveDestinationList.Clear();
            var visitsEnumerator = displayedContract.Schedule.GetEnumerator();
            foreach (Transform child in waveDestinationHolder) {
                if (!child.TryGetComponent(out WaveDestination destination)) {
                    continue;
                }
                // A null entry is still consumed, and this child is deactivated for it. Example: 3
                // entries and 5 children → 3 filled, 2 hidden.
                if (visitsEnumerator.MoveNext() && visitsEnumerator.Current != null) {
                    destination.gameObject.SetActiveWithCheck(true);
                    destination.SetDestination(visitsEnumerator.Current, displayedContract);
                    waveDestinationList.Add(destination);
                }
                else {
                    destination.gameObject.SetActiveWithCheck(false);
                }
            }

            while (visitsEnumerator.MoveNext()) { // more waves in contract than existing destination children
                var dest = waveDestinationPrefab.GetPooledInstance<WaveDestination>(waveDestinationHolder);
                dest.SetDestination(visitsEnumerator.Current, displayedContract);
                waveDestinationList.Add(dest);
            }

            visitsEnumerator.Dispose();
        }

        public void Clear() {
            displayedContract = null;
            foreach (var destination in waveDestinationList) {
                // Reused children were added to the list, so they are returned to the pool along
                // with newly pooled ones.
                destination.ReturnToPool();
            }

            waveDestinationList.Clear();
        }
    }
}
