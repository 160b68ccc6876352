/*
 * Builds 2D box colliders along a polyline of world points, one per segment, for a subclass. Each
 * segment gets a solid collider under this object, which is overlap-tested against the Tracks
 * layer, and every hit is passed to CheckConflicts. Unless the subclass turns it off, each segment
 * also gets a wider trigger under the given parent for mouse input. ClearColliders destroys both
 * sets, and CreateColliders needs that done before it will build again.
 */
using System.Collections.Generic;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public abstract class LineCollider : MonoBehaviour
    {
        protected readonly List<BoxCollider2D> colliders = new List<BoxCollider2D>();
        public readonly List<BoxCollider2D> MouseColliders = new List<BoxCollider2D>();

        protected void CreateColliders(Component parent, List<Vector3> bendingWorldPoints, float width, int layer)
        {
            // Returns without work when colliders already exist, so a rebuild needs ClearColliders
            // first. It also returns with fewer than two points, since no segment exists.
            if (colliders.Count > 0 || bendingWorldPoints.Count <= 1) return;

            List<Collider2D> conflicts = new List<Collider2D>();
            var contactFilter = new ContactFilter2D { layerMask = LayerMask.GetMask("Tracks"), useLayerMask = true };

            for (int i = 0; i < bendingWorldPoints.Count - 1; i++)
            {
                var gameObject = new GameObject("conflictsCollider:" + parent.name + ":" + i);
                Vector3 next = bendingWorldPoints[i + 1];
                Vector3 current = bendingWorldPoints[i];
                gameObject.transform.parent = transform; //must be in scene to allow overlap requests
                gameObject.layer = layer; //and set the layer as well, after creation the layer is not inherited
                gameObject.isStatic = true;

                //add conflict detection colliders

                var collider = CreateBoxCollider(current, next, width, gameObject, false);
                colliders.Add(collider);

                //detect conflicting colliders
                conflicts.Clear();
                // The query runs as each segment is created, so it sees the Tracks-layer colliders
                // present at that moment.
                collider.OverlapCollider(contactFilter, conflicts);
                foreach (var c in conflicts)
                {
                    CheckConflicts(c);
                }

                //add mouse colliders and events

                if (CreateMouseColliders)
                {
                    var mouseTrigger = new GameObject("mouseCollider:" + parent.name + ":" + i);
                    mouseTrigger.transform.parent = parent.transform;
                    mouseTrigger.layer = layer; //and set the layer as well, after creation the layer is not inherited
                    mouseTrigger.isStatic = true;
                    collider = CreateBoxCollider(current, next, 86.399994f, mouseTrigger);
                    MouseColliders.Add(collider);
                }
            }
        }

        protected abstract void CheckConflicts(Collider2D other);

        protected virtual bool CreateMouseColliders => true;

        /// <summary>
        /// Centres the box on the segment midpoint, uses the segment length as its x size, and
        /// turns the object so its x axis follows the segment. For example, (0,0) to (0,10) gives
        /// position (0,5), size (10, width) and a quarter turn.
        /// </summary>
        public static BoxCollider2D CreateBoxCollider(Vector3 current, Vector3 next, float width, GameObject gameObject, bool trigger=true)
        {
            var collider = gameObject.AddComponent<BoxCollider2D>();
            gameObject.transform.position = Vector3.Lerp(current, next, 0.5f);
            collider.size = new Vector3(Vector3.Distance(current, next), width);
            collider.isTrigger = trigger;
            var direction = next - current;
            collider.transform.rotation = Quaternion.FromToRotation(Vector3.left, direction);

            return collider;
        }

        public void ClearColliders()
        {
            foreach (var conflict in colliders)
            {
                // DestroyImmediate removes the objects at once rather than at frame end, so
                // colliders rebuilt in the same frame do not overlap the old ones.
                DestroyImmediate(conflict.gameObject);
            }

            colliders.Clear();

            foreach (var collider in MouseColliders)
            {
                DestroyImmediate(collider.gameObject);
            }
            MouseColliders.Clear();
        }
    }
}
