using Utils;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Game.Hints
{
    /// Template for structs describing hints. Usually popup windows/info/tips as bigger as moderately complex views. 
   public interface IHint
    {
        /// <summary>
        /// Unique key, also used to remember whether a hint was shown once.
        /// </summary>
        string Id { get; }
        CachedLocalizedString Title { get; }
        /// <summary>
        /// Whether the hint is listed in the hint menu.
        /// </summary>
        bool VisibleInMenu { get; }
        /// <summary>
        /// When true, the hint is not shown again after its first display.
        /// </summary>
        bool DisplayedOnlyOnce { get; }
        string Icon { get; }
        /// <summary>
        /// Called when the hint is added to the hint controller; OnUnregistered is called on
        /// removal.
        /// </summary>
        void OnRegistered();
        void OnUnregistered();
        /// <summary>
        /// Called once the hint controller is ready.
        /// </summary>
        void OnControllerInitialized();
        /// <summary>
        /// Loads the hint content under parent as an addressable; release the handle when done.
        /// </summary>
        AsyncOperationHandle<GameObject> ContentObject(Transform parent);
    }
}
