/*
 * Base class for hint definitions. Subclasses supply the id, title, icon and message address. They
 * may also override the registration, unregistration and controller-initialization hooks, which do
 * nothing here. ContentObject asynchronously instantiates the addressable at MessageAddress under
 * the given parent and returns the handle.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils;

namespace Game.Hints
{
    public abstract class AbstractHint : IHint
    {
        public AssetReference Content;
        protected HintsController HintsController;
        
        public abstract string Id { get; }
        public abstract CachedLocalizedString Title { get; }
        public abstract string Icon { get; }
        /// <summary>
        /// By default a hint is listed in the menu and flagged as displayed only once, unless a
        /// subclass overrides these.
        /// </summary>
        public virtual bool VisibleInMenu => true;
        public virtual bool DisplayedOnlyOnce => true;
        public abstract string MessageAddress { get; }

        protected AbstractHint( HintsController hintsController)
        {
            HintsController = hintsController;
        }

        public virtual void OnRegistered()
        {
            
        }

        public virtual void OnUnregistered()
        {
            
        }

        public virtual void OnControllerInitialized()
        {

        }
        
        public virtual AsyncOperationHandle<GameObject> ContentObject( Transform parent)
        {
            return Addressables.InstantiateAsync(MessageAddress, parent);
        }
    }
}
