/*
 * Creates a placeable's view by loading a prefab from Addressables by address and instantiating it
 * under a parent. Load tasks are cached per address in a static dictionary that every instance
 * shares, so one load serves all placeables with the same address. The saved state records only
 * the address and uuid, which is enough to rebuild an equivalent placeable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Game.Placeables.Items
{
    public class AddressablePlaceable : AbstractPlaceable
    {
        private readonly string address;
        private static readonly Dictionary<string, Task<GameObject>> prefabsCache = new Dictionary<string, Task<GameObject>>();

        protected AddressablePlaceable(string address, string uuid = null) : base(uuid)
        {
            this.address = address;
        }

        public override async Task<GameObject> GetGameObjectAsync(Transform parent)
        {
            if (prefabsCache.ContainsKey(address))
            {
                var prefabLoadingTask = prefabsCache[address];
                if (prefabLoadingTask.IsCompletedSuccessfully && prefabLoadingTask.Result == null)
                {
                    // A load that succeeded but yielded null empties the whole cache, so every
                    // address, not just this one, is loaded again later.
                    prefabsCache.Clear();
                }
            }

            if (!prefabsCache.ContainsKey(address))
            {
                var asyncOperationHandle = Addressables.LoadAssetAsync<GameObject>(address);
                await asyncOperationHandle;
                // The handle's task is stored only after the load has finished.
                prefabsCache[address] = asyncOperationHandle.Task;
            }

            var prefab = await prefabsCache[address];

            var asyncCreate =
                new Task<GameObject>(() => UnityEngine.Object.Instantiate(prefab, parent));
            // Instantiate is run through the current SynchronizationContext, so the caller must
            // have one; FromCurrentSynchronizationContext throws InvalidOperationException
            // otherwise.
            asyncCreate.Start(TaskScheduler.FromCurrentSynchronizationContext());

            return await asyncCreate;
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedAddressablePlaceable(this);
        }

        [Serializable]
        public class SavedAddressablePlaceable : SavedPlaceableState
        {
            private readonly string address;
            /// <summary>
            /// Parameterless constructor for serialization.
            /// </summary>
            protected SavedAddressablePlaceable() { }

            public SavedAddressablePlaceable(AddressablePlaceable placeable) : base(placeable)
            {
                address = placeable.address;
            }

            public override IPlaceable Load()
            {
                // Rebuilds the placeable from the saved address and the base state's uuid, keeping
                // its identity.
                return new AddressablePlaceable(address, uuid);
            }
        }
    }
}
