/*
 * Base model for anything placed on the board, holding its uuid, active flag, build-mode flag and
 * its links to a view GameObject and that object's BoardPlaceable component. A subclass creates
 * the view through GetGameObjectAsync, and PlaceObject attaches it, linking model and component
 * both ways. The active flag is kept on the model so a view attached later picks it up. Destroy
 * takes down any nested placeables, tells the placeable controller, disposes of the view by
 * pooling or destroying it, and then marks the model destroyed so views that arrive late are
 * thrown away.
 */
using System;
using System.Collections;
using Game.Board;
using Game.Building;
using Game.Context;
using UnityEngine;

namespace Game.Placeables.Items
{
    public abstract class AbstractPlaceable : IPlaceable
    {
        public GameObject GameObject;
        protected BoardPlaceable BoardPlaceable;
        protected bool destroyed = false;

        public abstract System.Threading.Tasks.Task<GameObject> GetGameObjectAsync(Transform parent);

        public abstract SavedPlaceableState GetSavedState();

        public string Uuid { get; }
        public virtual Vector3 CurrentPosition { get; set; }

        public virtual bool UsingCanvas => false;

        public virtual bool ShouldBeSaved => false;

        public virtual bool ShouldBeInSavedMap => false;

        public virtual bool ShouldBePooled => false;

        public bool InBuildMode { get; private set; }

        private bool active = true;

        public virtual bool Active
        {
            get
            {
                // Once a view exists its own active state is reported, not the stored flag.
                if (GameObject != null)
                {
                    return GameObject.activeSelf;
                }

                return active;
            }
            set
            {
                active = value;
                if(GameObject != null)
                {
                    GameObject.SetActiveWithCheck(active);
                }
            }
        }

        protected AbstractPlaceable(string uuid)
        {
            // A null uuid creates a fresh GUID string, and saved states pass their uuid back in to
            // keep the same identity.
            Uuid = uuid ?? Guid.NewGuid().ToString();
        }

        public static IPlaceable CreateFromBoard(AbstractPlaceable placeable, BoardPlaceable boardObject)
        {
            // Links the component to the model first, then the model to the component, just as
            // PlaceObject does.
            boardObject.SetPlaceable(placeable);
            placeable.OnBoardObjectLoaded(boardObject);
            return placeable;
        }
        
        public virtual void BuildModeOn()
        {
            InBuildMode = true;
            Refresh();
        }

        public virtual void BuildModeOff()
        {
            InBuildMode = false;
            Refresh();
        }

        public virtual void Refresh()
        {
            if(BoardPlaceable != null)
            {
                BoardPlaceable.Refresh();
            }
        }

        public virtual void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            if (gameObject == null)
            {
                return;
            }
            
            // An async view can finish loading after Destroy has run, so its board component is
            // destroyed instead of being attached.
            if (destroyed)
            {
                Debug.Log($"Placing already destroyed object. Destroying leftover {gameObject}");
                var boardObject = gameObject.GetComponent<BoardPlaceable>();
                boardObject?.Destroy();
                return;
            }

            if (BoardPlaceable != null)
            {
                Debug.Log($"Reusing Placeable {this}, destroying previous game object {gameObject}");
                // Only one view belongs to a model, so the earlier view is disposed of before it
                // is replaced.
                BoardPlaceable.Destroy();
            }

            GameObject = gameObject;
            GameObject.transform.position = position;
            InBuildMode = inBuildMode;
            CurrentPosition = position;
            var newBoardPlaceable = GameObject.GetComponent<BoardPlaceable>();
            if (newBoardPlaceable != null)
            {
                // SetPlaceable must come before Refresh because component overrides cast and cache
                // the model there; OnBoardObjectLoaded fills the BoardPlaceable field that Refresh
                // goes through, and without it Refresh does nothing.
                newBoardPlaceable.SetPlaceable(this);
                
                OnBoardObjectLoaded(newBoardPlaceable);
                Refresh();
            }
            if(!active)
            {
                // Applies an Active = false that was set before any view existed.
                GameObject.SetActiveWithCheck(false);
            }
        }

        public virtual void Destroy()
        {
            Destroy(0f);
        }

        public virtual void Destroy(float viewDestroyDelay)
        {
            var containerPlaceable = this as IPlaceableContainer;
            if (containerPlaceable != null)
            {
                // Nested placeables are destroyed before this container, and the list is then
                // emptied so they are not visited again.
                foreach (var nestedPlaceable in containerPlaceable.NestedPlaceables)
                {
                    nestedPlaceable.Destroy();
                }

                containerPlaceable.NestedPlaceables.Clear();
            }

            // A zero delay notifies the controller at once; otherwise a coroutine on the game
            // controller notifies it after the delay.
            if (viewDestroyDelay == 0f) Ctx.Deps.PlaceableController.PlaceableDestroyed(this);
            else Ctx.Deps.GameController.StartCoroutine(PlaceableDestroyedLate(viewDestroyDelay));
            
            // Pooled views go back to the controller's pool instead of being destroyed.
            if (ShouldBePooled && BoardPlaceable != null)
            {
                Ctx.Deps.PlaceableController.ReturnToPool(this, BoardPlaceable);
                if(viewDestroyDelay != 0f) throw new NotImplementedException("Support for delayed destroy in pooled placeables not implemented");
            }
            else if (BoardPlaceable != null)
            {
                BoardPlaceable.Destroy(viewDestroyDelay);
            }
            else if (GameObject != null)
            {
                GameObject.GetComponent<IBoardObject>()?.Clear();
                var boardObjectAnimator = GameObject.GetComponent<BoardObjectAnimator>();
                // If an animator is present but not yet destroying, the method returns here, so
                // CleanReferences and the destroyed flag below are not reached.
                if (boardObjectAnimator != null && !boardObjectAnimator.IsDestroying) return;
                UnityEngine.Object.Destroy(GameObject);
            }
            
            CleanReferences();
            // Set last; PlaceObject checks it to throw away views that arrive after destruction.
            destroyed = true;
        }

        private IEnumerator PlaceableDestroyedLate(float delay)
        {
            yield return new WaitForSeconds(delay);
            Ctx.Deps.PlaceableController.PlaceableDestroyed(this);
        }
        
        protected virtual void CleanReferences()
        {
            BoardPlaceable = null;
            GameObject = null;
        }

        protected virtual void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            BoardPlaceable = boardPlaceable;
        }

        public T GetBoardObject<T>() where T : BoardPlaceable
        {
            // A null link comes back as null, while a component of another type throws
            // InvalidCastException.
            return (T)BoardPlaceable;
        }
    }
}
