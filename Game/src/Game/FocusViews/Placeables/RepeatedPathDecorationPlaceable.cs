/*
 * Draws a highlight decoration along a path, then keeps spawning further copies of the same prefab
 * at a fixed interval. Each copy is decorated too, which gives a repeating effect. A coroutine on
 * the game controller drives the repetition. Enabled decides whether new copies get decorated.
 * Spawned copies are tracked so Destroy can stop the coroutine and remove them. An optional start
 * point picks which end of the path the decoration runs from.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class RepeatedPathDecorationPlaceable : Game.Placeables.Items.AddressablePlaceable, Game.Placeables.IAutoPositionPlaceable
    {
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Lazy and re-evaluated on every use, so each enumeration scales the stored points again.
        /// </summary>
        private IEnumerable<Vector3> RealPath =>
            path.Select(point => GameBoard.ScalePoint(point)); // Paths are stored in a different scale

        /// <summary>
        /// First() throws on an empty path, so the path needs at least one point.
        /// </summary>
        public Vector3 PlacingPosition => RealPath.First();

        private readonly Vector2? startGridPoint;
        private readonly List<Vector2> path;
        private readonly Color color;
        /// <summary>
        /// Passed to WaitForSeconds as the delay between spawned copies, so it is in seconds.
        /// </summary>
        private readonly int intervalMinSec;

        /// <summary>
        /// Copies destroyed elsewhere compare equal to null through Unity's overloaded ==, which is
        /// what the pruning and Destroy checks rely on.
        /// </summary>
        readonly List<HighlightPathDecoration> additionalDecorations = new List<HighlightPathDecoration>();
        Coroutine coroutine;

        public RepeatedPathDecorationPlaceable(List<Vector2> path, Color color, int intervalMinSec,
            Vector2? startGridPoint = null)
            : base("Assets/Prefabs/Decorations/Highlight Path Decoration Prefab.prefab")
        {
            this.startGridPoint = startGridPoint;
            this.path = path;
            this.color = color;
            this.intervalMinSec = intervalMinSec;
        }

        protected override void OnBoardObjectLoaded(Game.Placeables.Items.BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);

            Decorate(boardPlaceable.GetComponent<HighlightPathDecoration>());

            // The coroutine runs on the game controller rather than on the decoration's own
            // object, so it must be stopped explicitly in Destroy.
            coroutine = Context.Ctx.Deps.GameController.StartCoroutine(RepeatDecoration());
        }

        private void Decorate(HighlightPathDecoration highlightPathDecoration)
        {
            var points = RealPath;
            // The path is reversed when a start point is given and the first scaled point is not
            // that start point. Example: path A,B,C with start C is decorated as C,B,A.
            if (startGridPoint.HasValue && RealPath.First() != GameBoard.ScalePoint(startGridPoint.Value))
            {
                points = points.Reverse();
            }

            highlightPathDecoration.Decorate(points, color);
        }

        private IEnumerator RepeatDecoration()
        {
            while (true)
            {
                // The destroyed flag is checked once per cycle, before the wait.
                if (destroyed) yield break;

                yield return new WaitForSeconds(intervalMinSec);

                // Each cycle requests a fresh instance under the board transform, then polls once
                // per frame until it has loaded.
                var boardPlaceableTask = GetGameObjectAsync(Context.Ctx.Deps.GameBoard.Transform);

                while (!boardPlaceableTask.IsCompleted)
                {
                    yield return new WaitForEndOfFrame();
                }

                var highlightPathDecoration = boardPlaceableTask.Result.GetComponent<HighlightPathDecoration>();
                // The copy is recorded before the Enabled check, so copies left undecorated are
                // still removed by Destroy.
                additionalDecorations.Add(highlightPathDecoration);

                if (Enabled)
                {
                    yield return new WaitForEndOfFrame();

                    Decorate(highlightPathDecoration);
                }

                // Drops entries whose objects have already been destroyed, so the list does not
                // keep growing with dead copies.
                additionalDecorations.RemoveAll(p => p == null);
            }
        }

        public override void Destroy()
        {
            // The coroutine is stopped before the copies are destroyed, so no new copy can be
            // added during teardown.
            if (coroutine != null)
            {
                Context.Ctx.Deps.GameController.StopCoroutine(coroutine);
                coroutine = null;
            }

            additionalDecorations.ForEach(p =>
            {
                if (p != null)
                    Object.Destroy(p.gameObject);
            });

            additionalDecorations.Clear();

            base.Destroy();
        }
    }
}
