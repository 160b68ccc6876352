/*
 * Declares an object on the board that has a uuid and position and switches build mode on and off.
 * It creates its GameObject asynchronously under a parent, is placed, reports saved state and is
 * destroyed.
 */
using System.Threading.Tasks;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Placeables
{
    public interface IPlaceable
    {
        string Uuid { get; }
        Vector3 CurrentPosition { get; set; }
        bool UsingCanvas { get; }
        bool ShouldBePooled { get; }
        bool ShouldBeSaved { get; }
        bool ShouldBeInSavedMap { get; }

        void BuildModeOn();

        void BuildModeOff();
        Task<GameObject> GetGameObjectAsync(Transform parent);
        /// <summary>
        /// inBuildMode defaults to true, so callers placing outside build mode must pass false.
        /// </summary>
        void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true);
        SavedPlaceableState GetSavedState();
        void Destroy();
        T GetBoardObject<T>() where T : BoardPlaceable;
    }
}
