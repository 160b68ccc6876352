/*
 * Component on a placeable's view that points back to its model and handles tearing the view down.
 * Refresh is an empty hook that subclasses fill in. Destroy drops the model link, clears any board
 * object, and destroys the GameObject unless an animator is present and not yet destroying.
 */
using System;
using System.Collections;
using Game.Board;
using Game.Building;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class BoardPlaceable : MonoBehaviour
    {
        public IPlaceable Placeable;

        public virtual void SetPlaceable(IPlaceable placeable)
        {
            Placeable = placeable;
        }

        public virtual void Refresh()
        {
        }

        public virtual void Destroy()
        {
            Placeable = null;
            GetComponent<IBoardObject>()?.Clear();
            
            var boardObjectAnimator = GetComponent<BoardObjectAnimator>();
            // With an animator present but not yet destroying, the GameObject is left in place.
            if (boardObjectAnimator != null && !boardObjectAnimator.IsDestroying) return;
            
            UnityEngine.Object.Destroy(gameObject);
        }

        public virtual void Destroy(float viewDestroyDelay)
        {
            if (viewDestroyDelay == 0f) Destroy();
            else StartCoroutine(DestroyLate(viewDestroyDelay));
        }

        private IEnumerator DestroyLate(float delay)
        {
            yield return new WaitForSeconds(delay);
            Destroy();
        }
    }
}
