/*
 * Declares the board's placing service. Placeables go either at their own position or at an
 * explicit one, as awaitable tasks or as coroutines, under an optional holder. The controller also
 * toggles build mode, queries placeables and model objects by type, returns placeables to a pool
 * and regroups stacking ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Placeables
{
    public interface IPlaceableController
    {
        /// <summary>
        /// Task and coroutine variants come in pairs, both for the auto-positioned case and for the
        /// explicit-position case.
        /// </summary>
        Task<GameObject> PlaceTask(IAutoPositionPlaceable placeable, GameObject holder = null);
        Coroutine PlaceCoroutine(IAutoPositionPlaceable placeable, GameObject holder = null);
        Task<GameObject> PlaceTask(IPlaceable placeable, Vector3 position, GameObject holder = null);
        Coroutine PlaceCoroutine(IPlaceable placeable, Vector3 position, GameObject holder = null);
        void PlaceFromGameObject(IAutoPositionPlaceable placeable, GameObject prefab);
        void BuildModeOff();
        void BuildModeOn();
        bool IsAlignToGridPressed();

        void Clear();
        IEnumerable<T> GetPlaceablesOfType<T>() where T : IPlaceable;
        IEnumerable<T> GetModelObjectsOfType<T>() where T : class;
        void PlaceableDestroyed(IPlaceable placeable);
        void ChangeStackingPlaceableGroup(IStackingPlaceable stackingPlaceable);
        void ReturnToPool(IPlaceable placeable, Items.BoardPlaceable boardPlaceable);
        GameObject PlaceableHolder { get; }
        Coroutine StartCoroutine(IEnumerator routine);
    }
}
