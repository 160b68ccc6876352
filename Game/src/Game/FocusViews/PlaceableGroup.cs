/*
 * Collects placeables with starting positions, spawns them one at a time through the placeable
 * controller in insertion order, and lays out collision-aware ones so they avoid registered lines
 * and the rectangles already reserved. Add queues an item in both order and placeablePositions;
 * Place walks a snapshot of order and awaits PlacePlaceable for each item, which moves the item
 * from placeablePositions into spawnedGameObjects and then calls PlaceablePlaced to reserve its
 * rectangle. Yield markers from AddYield make a pass pause instead of spawning. Clear stops the
 * coroutine, destroys the items and sets a flag that stops pending steps, and Reposition reruns
 * the rectangle layout on objects already spawned.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.FocusViews.Placeables.Items;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Screen = UnityEngine.Screen;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Rect = UnityEngine.Rect;

namespace Game.FocusViews
{
    public class PlaceableGroup : IEnumerable<IPlaceable>
    {
        /// <summary>
        /// Positions given to Add, keyed by placeable; PlacePlaceable removes an entry once its
        /// object is spawned, so the keys here are the items not yet spawned.
        /// </summary>
        private readonly ConcurrentDictionary<IPlaceable, Vector3> placeablePositions = new ConcurrentDictionary<IPlaceable, Vector3>();
        /// <summary>
        /// Spawned object per placeable; the value can be null when PlaceTask yields null, and
        /// PlaceablePlaced then skips it.
        /// </summary>
        private readonly Dictionary<IPlaceable, GameObject> spawnedGameObjects = new Dictionary<IPlaceable, GameObject>();
        /// <summary>
        /// Insertion-ordered queue, yield markers included; Add uses it to reject duplicates and
        /// Place removes the items a completed pass handled.
        /// </summary>
        private readonly List<IPlaceable> order = new List<IPlaceable>();
        /// <summary>
        /// Point arrays from ICollisionLinePlaceable items; each pair of consecutive points is a
        /// segment that dynamic placements must not touch. Remove matches arrays by reference.
        /// </summary>
        private readonly List<Vector3[]> collidingLines = new List<Vector3[]>();
        /// <summary>
        /// Rectangles reserved by placed collision placeables, at most one per placeable; a dynamic
        /// candidate overlapping any of them is rejected.
        /// </summary>
        private readonly Dictionary<IPlaceable, Rect> collidingRects = new Dictionary<IPlaceable, Rect>();
        private readonly List<RectanglePlaceable> debugVisualRectangles = new List<RectanglePlaceable>();

        /// <summary>
        /// Grown by AddRect to enclose every reserved rectangle; it starts as a zero-size box at
        /// the origin unless Place is given bounds.
        /// </summary>
        private Bounds boundingBox;
        private bool cleared;
        private Coroutine placingCoroutine;
        /// <summary>
        /// Bumped by each Place call so a running pass can tell that a newer pass has started.
        /// </summary>
        private int placeRun;

        /// <summary>
        /// Seconds each yield marker pauses a pass.
        /// </summary>
        private const float YieldingTime = 0.1f;

        /// <summary>
        /// Iterates a fixed array snapshot; the generic Current gives null outside the range, while
        /// the non-generic Current throws InvalidOperationException.
        /// </summary>
        private class PlaceableGroupEnumerator : IEnumerator<IPlaceable>
        {
            private IPlaceable[] _items;
            private IPlaceable current;

            public PlaceableGroupEnumerator(IPlaceable[] items)
            {
                _items = items;
            }

            private int _currentIndex = -1;

            public bool MoveNext()
            {
                _currentIndex++;
                current = _currentIndex < _items.Length ? _items[_currentIndex] : null;
                return _currentIndex < _items.Length;
            }

            public void Reset()
            {
                _currentIndex = -1;
                current = null;
            }
            IPlaceable IEnumerator<IPlaceable>.Current => this.current;

            public object Current
            {
                get
                {
                    if (_currentIndex >= 0 && _currentIndex < _items.Length)
                    {
                        return _items[_currentIndex];
                    }
                    else
                        throw new InvalidOperationException();
                }
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Pause marker: PlacePlaceable waits on it instead of spawning, so its spawn, save and
        /// board-object members throw and Destroy does nothing.
        /// </summary>
        private class YieldPlaceable: IPlaceable
        {
            public string Uuid { get; }
            public Vector3 CurrentPosition { get; set; }
            public bool UsingCanvas { get; }
            public bool ShouldBePooled { get; }
            public bool ShouldBeSaved { get; }
            public bool ShouldBeInSavedMap { get; }

            public void BuildModeOn()
            {
            }

            public void BuildModeOff()
            {
            }

            public Task<GameObject> GetGameObjectAsync(Transform parent)
            {
                throw new NotSupportedException();
            }

            public void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
            {
                throw new NotSupportedException();
            }

            public SavedPlaceableState GetSavedState()
            {
                throw new NotSupportedException();
            }

            public void Destroy()
            {
            }

            public T GetBoardObject<T>() where T : BoardPlaceable
            {
                throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// A new instance each call is needed because Add ignores a placeable already queued; each
        /// marker queued adds one 0.1 s pause.
        /// </summary>
        public void AddYield()
        {
            Add(new YieldPlaceable(), Vector3.zero);
        }

        public void Add(IPlaceable placeable)
        {
            Add(placeable, Vector3.zero);
        }

        /// <summary>
        /// Re-adding a queued placeable is ignored; the position given is used only when no cached
        /// or automatic position applies in PlacePlaceable.
        /// </summary>
        public void Add(IPlaceable placeable, Vector3 position)
        {
            if (order.Contains(placeable))
            {
                return;
            }

            // TryAdd does not overwrite a position already stored for the same key.
            placeablePositions.TryAdd(placeable, position);
            order.Add(placeable);

            // The line is registered at Add time, before spawning, so dynamic placements later in
            // the same pass already avoid it.
            if (placeable is ICollisionLinePlaceable collisionLinePlaceable)
            {
                collidingLines.Add(collisionLinePlaceable.CollidingLine);
            }
        }

        public void Clear()
        {
            // Stops the pass started by PlaceStandalone, if any, before the collections are
            // emptied.
            if (placingCoroutine is not null)
            {
                Ctx.Deps.GameController.StopCoroutine(placingCoroutine);
                placingCoroutine = null;
            }

            // A placeable stays in placeablePositions until it spawns and is in spawnedGameObjects
            // afterwards, so these two loops reach pending and spawned items.
            foreach (var placeable in spawnedGameObjects.Keys)
            {
                placeable.Destroy();
            }


            foreach (var placeable in placeablePositions.Keys)
            {
                placeable.Destroy();
            }


            foreach (var rect in debugVisualRectangles)
            {
                rect.Destroy();
            }

            debugVisualRectangles.Clear();

            placeablePositions.Clear();
            order.Clear();
            collidingRects.Clear();
            spawnedGameObjects.Clear();
            collidingLines.Clear();
            debugVisualRectangles.Clear();

            // Set last; Place, PlacePlaceable and PlaceablePlaced check it, so an awaited spawn
            // that finishes after Clear is destroyed rather than laid out.
            cleared = true;
        }

        /// <summary>
        /// Keeps the coroutine handle so Clear can stop this pass.
        /// </summary>
        public void PlaceStandalone()
        {
            placingCoroutine = Ctx.Deps.GameController.StartCoroutine(Place().AsIEnumerator());
        }

        /// <summary>
        /// Without an argument the current boundingBox is kept and keeps growing from earlier
        /// rectangles.
        /// </summary>
        public async Task Place(Bounds? boundingBox = null)
        {
            if (boundingBox is not null)
            {
                this.boundingBox = boundingBox.Value;
            }

            // A newer Place walks everything still in order, so an older pass stops at its next item.
            var run = ++placeRun;
            // Copied so that Add calls made during the awaits below do not change the list being
            // walked.
            var pass = order.ToList();

            foreach (var placeable in pass)
            {
                if (cleared || run != placeRun)
                {
                    break;
                }

                await PlacePlaceable(placeable);
            }

            // Items added during this pass stay queued for the next Place.
            if (run == placeRun)
            {
                // Removing by membership in the snapshot also drops yield markers and items
                // PlacePlaceable skipped, so a finished pass never revisits them.
                order.RemoveAll(pass.Contains);
            }
        }

        /// <summary>
        /// Spawns one queued item and picks its position in this order: the position cached in
        /// FocusViewController under the item's node and key, then the automatic position of an
        /// IAutoPositionPlaceable, then the position given to Add. For example, an
        /// ISavedPositionPlaceable with no cached entry that is also an IAutoPositionPlaceable
        /// takes the automatic path.
        /// </summary>
        private async Task PlacePlaceable(IPlaceable placeable)
        {
            if (cleared)
            {
                return;
            }

            // yield
            if (placeable is YieldPlaceable)
            {
                // The marker stays in placeablePositions because this returns before the removal
                // at the end; RemoveAllYields is what drops markers.
                await new WaitForSeconds(YieldingTime);
                return;
            }

            // Skips items that Remove dropped while an earlier item was being awaited.
            if (!order.Contains(placeable))
            {
                return;
            }

            // An item with no pending position has already spawned or was removed, so it is not
            // spawned a second time.
            if (!placeablePositions.Keys.Contains(placeable))
            {
                return;
            }
            
            GameObject gameObject;  
            
            
            if (placeable is ISavedPositionPlaceable savedPositionPlaceable)
            {
                var position = Ctx.Deps.FocusViewController
                    .GetPlaceablePosition(savedPositionPlaceable.NodeForPositionCache,
                        savedPositionPlaceable.KeyForPositionCache);

                if (position is not null)
                {
                    gameObject = await Ctx.Deps.PlaceableController.PlaceTask(placeable, position.Value);
                }
                else if (placeable is IAutoPositionPlaceable autoPositionPlaceable)
                {
                    gameObject = await Ctx.Deps.PlaceableController.PlaceTask(autoPositionPlaceable);
                }
                else
                {
                    gameObject = await Ctx.Deps.PlaceableController.PlaceTask(placeable, placeablePositions[placeable]);
                }
            }
            else if (placeable is IAutoPositionPlaceable autoPositionPlaceable)
            {
                gameObject = await Ctx.Deps.PlaceableController.PlaceTask(autoPositionPlaceable);
            }
            else
            {
                gameObject = await Ctx.Deps.PlaceableController.PlaceTask(placeable, placeablePositions[placeable]);
            }

            // Recorded before the layout step so Reposition and enumeration see the object.
            spawnedGameObjects[placeable] = gameObject;

            // Leaving the pending map marks the item as spawned, which also takes it out of
            // GetBoundingBox.
            placeablePositions.TryRemove(placeable, out _);

            PlaceablePlaced(placeable, gameObject);
        }

        /// <summary>
        /// Re-lays out the given spawned placeables against all other reserved rectangles; the loop
        /// returns at the first argument that has no spawned object, so the arguments after it are
        /// not handled.
        /// </summary>
        public void Reposition(params IPlaceable[] placeables)
        {
            foreach (var placeable in placeables)
            {
                if (!spawnedGameObjects.ContainsKey(placeable))
                {
                    return;
                }
                if (placeable is IAutoPositionPlaceable autoPositionPlaceable)
                {
                    // Only auto-positioned objects jump to their current PlacingPosition; the
                    // others are laid out from where they stand.
                    spawnedGameObjects[placeable].transform.position = autoPositionPlaceable.PlacingPosition;
                }
                
                // Dropping its own old rectangle stops the placeable from colliding with itself in
                // the search.
                collidingRects.Remove(placeable);

                PlaceablePlaced(placeable, spawnedGameObjects[placeable]);
            }
        }

        /// <summary>
        /// Clears every reserved rectangle and lays out all spawned objects again in dictionary
        /// enumeration order, each avoiding the rectangles of those handled before it.
        /// </summary>
        public void Reposition()
        {
            foreach (var rect in debugVisualRectangles)
            {
                rect.Destroy();
            }

            debugVisualRectangles.Clear();

            collidingRects.Clear();
            foreach (var kv in spawnedGameObjects)
            {
                PlaceablePlaced(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Reserves a collision rectangle for a placed object: canvas-based static placeables
        /// reserve the rectangle they already occupy, while dynamic ones use a cached position or
        /// search for a free spot and tween there. Other placeables reserve nothing.
        /// </summary>
        private void PlaceablePlaced(IPlaceable placeable, GameObject gameObject)
        {
            if (cleared)
            {
                placeable.Destroy();
                return;
            }
            
            if (gameObject == null)
            {
                return;
            }

            if (placeable.UsingCanvas && placeable is IFocusViewCollisionStaticPlaceable)
            {
                // The explicit cast throws InvalidCastException if the object has no
                // RectTransform.
                var rectTransform = (RectTransform)gameObject.transform;

                // Shifts from the pivot to the rectangle centre using the unscaled size; for
                // example pivot (0,0) with a 100×40 rect gives an offset of (50,20).
                var pivotOffset = new Vector3((0.5f - rectTransform.pivot.x) * rectTransform.rect.width,
                    (0.5f - rectTransform.pivot.y) * rectTransform.rect.height, 0);
                var middlePosition = gameObject.transform.position + pivotOffset;
                // The reserved rectangle is the scaled size centred on that middle; width 100 at
                // scale.x 2 spans middle.x−100 to middle.x+100.
                var scale = gameObject.transform.localScale;

                // calc obb in screen.pos and set in dict
                var rectSpace = new Rect(middlePosition.x - (rectTransform.rect.width * scale.x) / 2,
                    middlePosition.y - (rectTransform.rect.height * scale.y) / 2,
                    rectTransform.rect.width * scale.x,
                    rectTransform.rect.height * scale.y);

                AddRect(placeable, rectSpace);
            }
            else if (placeable is IFocusViewCollisionDynamicPlaceable)
            {
                // Dynamic placement tries up to 200 candidate positions around an anchor, padding
                // each rectangle by 20 units (10 per side).
                var found = false;
                var counter = 0;
                var rect = (RectTransform)gameObject.transform;

                var scale = gameObject.transform.localScale;
                var size = rect.rect;

                // Middle-screen placeables anchor at the horizontal screen centre, 150 pixels
                // below the top, converted to world space; others start from where they are.
                var middlePos = placeable is IMiddleScreenPlacement
                    ? Ctx.Deps.MainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height - 150, 0))
                    : gameObject.transform.position;


                Vector3? pos = null;

                // A cached position reserves a padded rectangle centred on it and returns without
                // moving the object, since PlacePlaceable already placed it there.
                if (placeable is ISavedPositionPlaceable v)
                {
                    var placingPosition = pos = Ctx.Deps.FocusViewController
                        .GetPlaceablePosition(v.NodeForPositionCache, v.KeyForPositionCache);

                    if (placingPosition is not null)
                    {
                        var placeableSpace = new Rect(pos.Value.x - (rect.rect.width * scale.x + 20) / 2,
                            pos.Value.y - (rect.rect.height * scale.y + 20) / 2,
                            rect.rect.width * scale.x + 20,
                            rect.rect.height * scale.y + 20);
                        
                        AddRect(placeable, placeableSpace);
                        return;
                    }
                }

                var placeableRect = Rect.zero;
                var placeablePosition = Vector3.zero;

                // Candidate order: counter 0 is the anchor; 1–65 alternate y−15 (odd) and y+15
                // (even); 66–132 alternate x+15 (even) and x−15 (odd); 133–199 follow a spiral
                // whose radius grows 17 units per step while the angle turns a full circle every
                // 66 steps, so counter 166 lies 561 units from the anchor at angle π.
                while (!found && counter < 200)
                {
                    if (counter == 0)
                    {
                        placeablePosition = middlePos;
                    }
                    else if (counter < 66)
                    {
                        var offset = 15f * (counter % 2 == 0 ? 1 : -1);
                        placeablePosition = new Vector3(middlePos.x, middlePos.y + offset, middlePos.z);
                    }
                    else if (counter < 133)
                    {
                        var offset = 15f * (counter % 2 == 0 ? 1 : -1);
                        placeablePosition = new Vector3(middlePos.x + offset, middlePos.y, middlePos.z);
                    }
                    else
                    {
                        float angle = (counter - 133) / 66f * Mathf.PI * 2;
                        float offset = (counter - 133) * 17;
                        placeablePosition = new Vector3(middlePos.x + (offset * Mathf.Cos(angle)),
                            middlePos.y + (offset * Mathf.Sin(angle)), middlePos.z);
                    }

                    counter++;

                    // Pivot correction uses the unscaled size, the same way as the static branch.
                    var pivotOffset = new Vector3((0.5f - rect.pivot.x) * rect.rect.width,
                        (0.5f - rect.pivot.y) * rect.rect.height, 0);
                    var middlePosition = placeablePosition + pivotOffset;

                    // Padded candidate rectangle; a 100-wide rect at scale 1 reserves 120 units.
                    placeableRect = new Rect(middlePosition.x - (rect.rect.width * scale.x + 20) / 2,
                        middlePosition.y - (rect.rect.height * scale.y + 20) / 2,
                        rect.rect.width * scale.x + 20,
                        rect.rect.height * scale.y + 20);

                    var collides = false;
                    // The Vector2 conversions drop z, so the test runs in the x/y plane.
                    foreach (var points in collidingLines)
                    {
                        for (var i = 0; i < (points.Length - 1); i++)
                        {
                            Vector2 point1 = points[i];
                            Vector2 point2 = points[i + 1];


                            if (LineIntersectsRect(point1, point2, placeableRect))
                            {
                                collides = true;
                                break;
                            }
                        }
                        if (collides)
                        {
                            break;
                        }
                    }

                    if (!collides)
                    {
                        foreach (var collidingRect in collidingRects.Values)
                        {
                            if (placeableRect.Overlaps(collidingRect))
                            {
                                collides = true;
                                break;
                            }
                        }
                    }

                    if (!collides)
                    {
                        found = true;
                        // The rectangle is reserved at the target at once, while the object
                        // animates there over 0.2 s.
                        rect.DOMove(placeablePosition, 0.2f).SetEase(Ease.OutCubic).Play();
                    }
                }

                // After 200 failed candidates the object still moves to the last one tried but
                // reserves no rectangle, so later placements may overlap it.
                if (!found)
                {
                    Debug.LogWarning("Can't place detail in 100 loops: " + placeable);
                    rect.DOMove(placeablePosition, 0.2f).SetEase(Ease.OutCubic).Play();
                    return;
                }

                AddRect(placeable, placeableRect);
            }
        }

        /// <summary>
        /// Unions renderer bounds of the pending, not yet spawned placeables only; with none it
        /// returns a zero-size box at the origin.
        /// </summary>
        public Bounds GetBoundingBox()
        {
            Bounds? _boundingBox = null;
            foreach (var placeable in placeablePositions.Keys)
            {
                var r = placeable.GetBoardObject<BoardPlaceable>().GetComponentInChildren<Renderer>();
                if (!_boundingBox.HasValue)
                {
                    _boundingBox = r.bounds;
                    continue;
                }

                var _bounds = _boundingBox.Value;

                _bounds.Encapsulate(r.bounds);
                _boundingBox = _bounds;
            }

            if (_boundingBox is null)
            {
                return new Bounds();
            }

            return _boundingBox.Value;
        }

        /// <summary>
        /// Grows boundingBox by the four corners at z 0 and stores the rectangle, replacing any
        /// earlier one for the same placeable.
        /// </summary>
        private void AddRect(IPlaceable placeable, Rect rect)
        {
            var c1 = new Vector3(rect.xMin, rect.yMin, 0.0f);
            var c2 = new Vector3(rect.xMin, rect.yMax, 0.0f);
            var c3 = new Vector3(rect.xMax, rect.yMin, 0.0f);
            var c4 = new Vector3(rect.xMax, rect.yMax, 0.0f);
            
            boundingBox.Encapsulate(c1);
            boundingBox.Encapsulate(c2);
            boundingBox.Encapsulate(c3);
            boundingBox.Encapsulate(c4);
            
            collidingRects[placeable] = rect;
        }

        /// <summary>
        /// Only unregisters the placeable; destroying it is left to the caller.
        /// </summary>
        public void Remove(IPlaceable placeable)
        {
            placeablePositions.TryRemove(placeable, out _);
            spawnedGameObjects.Remove(placeable);
            collidingRects.Remove(placeable);
            order.Remove(placeable);

            if (placeable is ICollisionLinePlaceable collisionLinePlaceable)
            {
                collidingLines.Remove(collisionLinePlaceable.CollidingLine);
            }
        }

        /// <summary>
        /// Matches the exact type or a subclass, so an interface T matches nothing because
        /// IsSubclassOf ignores interfaces. Both queries are copied with ToList because Remove
        /// changes the dictionaries.
        /// </summary>
        public void RemoveAll<T>()
        {
            foreach (var placeable in placeablePositions.Keys.Where(p => p.GetType() == typeof(T) || p.GetType().IsSubclassOf(typeof(T))).ToList())
            {
                Remove(placeable);
                placeable.Destroy();
            }
            
            foreach (var placeable in spawnedGameObjects.Keys.Where(p => p.GetType() == typeof(T) || p.GetType().IsSubclassOf(typeof(T))).ToList())
            {
                Remove(placeable);
                placeable.Destroy();
            }
        }

        /// <summary>
        /// True when either endpoint lies inside the rectangle or the segment crosses one of its
        /// four edges; a segment fully inside is caught by the Contains checks.
        /// </summary>
        private bool LineIntersectsRect(Vector2 p1, Vector2 p2, Rect rect)
        {
            return rect.Contains(p1) || rect.Contains(p2) ||
                   LineIntersectsLine(p1, p2, new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMax, rect.yMin)) ||
                   LineIntersectsLine(p1, p2, new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMin, rect.yMax)) ||
                   LineIntersectsLine(p1, p2, new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMin, rect.yMax)) ||
                   LineIntersectsLine(p1, p2, new Vector2(rect.xMax, rect.yMax), new Vector2(rect.xMax, rect.yMin));
        }
        
        /// <summary>
        /// Parametric segment test: d is the cross product of the two directions and r and s are
        /// the crossing positions along each segment, both needing to lie in 0–1. For (0,0)-(2,2)
        /// against (0,2)-(2,0), q=−4 and d=−8, so r=0.5, then s=0.5, giving a hit at the midpoints.
        /// Parallel or collinear segments (d=0) count as no hit.
        /// </summary>
        private bool LineIntersectsLine(Vector2 l1p1, Vector2 l1p2, Vector2 l2p1, Vector2 l2p2)
        {
            float q = (l1p1.y - l2p1.y) * (l2p2.x - l2p1.x) - (l1p1.x - l2p1.x) * (l2p2.y - l2p1.y);
            float d = (l1p2.x - l1p1.x) * (l2p2.y - l2p1.y) - (l1p2.y - l1p1.y) * (l2p2.x - l2p1.x);

            if( d == 0 )
            {
                return false;
            }

            float r = q / d;

            q = (l1p1.y - l2p1.y) * (l1p2.x - l1p1.x) - (l1p1.x - l2p1.x) * (l1p2.y - l1p1.y);
            float s = q / d;

            if( r < 0 || r > 1 || s < 0 || s > 1 )
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Yield markers never leave placeablePositions on their own, so this is what clears them
        /// from the group and its enumeration.
        /// </summary>
        public void RemoveAllYields()
        {
            RemoveAll<YieldPlaceable>();
        }
        
        /// <summary>
        /// Enumerates a snapshot of spawned and pending placeables, duplicates merged by Union, so
        /// the group can change during iteration without affecting it.
        /// </summary>
        public IEnumerator<IPlaceable> GetEnumerator()
        {
            return new PlaceableGroupEnumerator((
                    spawnedGameObjects.Keys.Union(placeablePositions.Keys).ToArray()
                )
            );
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
