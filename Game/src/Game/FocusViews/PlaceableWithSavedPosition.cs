/*
 * Ties a board object's position to the focus view controller's position cache. On each update it
 * first finds the placeable of the BoardPlaceable on the same object, then reads the cached
 * position once and moves there. After that it writes the transform position back whenever it
 * differs from the last saved value. Disabling resets this state, so the next enable reads the
 * cache again.
 */
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews
{
    public class PlaceableWithSavedPosition: MonoBehaviour
    {
        private ISavedPositionPlaceable placeable;
        private Vector3? savedPosition;
        private BoardPlaceable boardPlaceable;
        private bool positionSet;

        private void Awake()
        {
            boardPlaceable = GetComponent<BoardPlaceable>();
            
            if (boardPlaceable == null)
            {
                Debug.LogWarning("Can't use PlaceableWithSavedPosition without BoardPlaceable attached.");
                return;
            }
        }

        private void OnDisable()
        {
            savedPosition = null;
            positionSet = false;
            placeable = null;
        }

        private void Update()
        {
            // Looked up in Update because the BoardPlaceable's placeable may still be unset during
            // Awake.
            if (placeable is null)
            {
                if (boardPlaceable == null)
                {
                    return;
                }
                
                if (boardPlaceable.Placeable is null)
                {
                    return;
                }
                
                placeable = boardPlaceable.Placeable as ISavedPositionPlaceable;
                if (placeable is null)
                {
                    Debug.LogWarning("Placeable must implement ISavedPositionPlaceable to use PlaceableWithSavedPosition.");
                    boardPlaceable = null;
                    // Removes only this component; the game object stays.
                    Destroy(this);
                    return;
                }
                
            }

            // ??= reads the cache only while nothing has been loaded or saved yet.
            savedPosition ??= Ctx.Deps.FocusViewController
                .GetPlaceablePosition(placeable.NodeForPositionCache, placeable.KeyForPositionCache);

            if (!positionSet && savedPosition.HasValue)
            {
                transform.position = savedPosition.Value;
                positionSet = true;
            }
            
            // With nothing cached, the current position is saved on the first frame as the initial
            // entry.
            if (savedPosition is null || transform.position != savedPosition.Value)
            {
                Ctx.Deps.FocusViewController.SavePlaceablePosition(placeable.NodeForPositionCache,
                    placeable.KeyForPositionCache,
                    transform.position);
                savedPosition = transform.position;
            }
        }
    }
}
