/*
 * Takes highlighters from a pool and aims them at a focusable object or a bounds box, both
 * parented under the game board, or at a UI RectTransform that becomes their parent. Callers keep
 * the returned instance and later hand it back to ClearHighlight.
 */
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Hud.InGame.PanelControllers;
using UnityEngine;

namespace Game
{
    public class HighlightController : Controller.AbstractController, IHighlightController
    {
        /// <summary>
        /// Prefab whose pool supplies every highlighter returned here.
        /// </summary>
        public Highlighter HighlighterPrefab;

        public Highlighter Highlight(IFocusable focusable)
        {
            var highlighter = HighlighterPrefab.GetPooledInstance<Highlighter>(Deps.GameBoard.Transform);
            highlighter.Focus(focusable);
            highlighter.Animator.enabled = false;
            highlighter.AnimateShort();

            return highlighter;
        }

        public Highlighter Highlight(Bounds bounds)
        {
            // Default padding of 30 by 30, passed to the overload below.
            return Highlight(bounds, new Vector2(30f, 30f));
        }

        public Highlighter Highlight(Bounds bounds, Vector2 expands)
        {
            // Expansion is applied to a local copy, so the caller's bounds stay as passed; Expand
            // grows the total size, so 30 by 30 turns a 100 by 50 box into 130 by 80, which is 15
            // more on each side.
            Bounds boundsCopy = new Bounds(bounds.center, bounds.size);
            boundsCopy.Expand(expands);

            var highlighter = HighlighterPrefab.GetPooledInstance<Highlighter>(Deps.GameBoard.Transform);
            highlighter.Focus(boundsCopy);
            highlighter.AnimateShort();
            highlighter.Animator.enabled = false;

            return highlighter;
        }

        public Highlighter Highlight(RectTransform transform)
        {
            var highlighter = HighlighterPrefab.GetPooledInstance<Highlighter>(transform);
            highlighter.Focus(transform);
            highlighter.AnimateShort();
            // Unlike the board overloads, the UI highlighter keeps its Animator running after the
            // short animation starts.
            highlighter.Animator.enabled = true;

            return highlighter;
        }

        public void ClearHighlight(Highlighter highlighter)
        {
            if (highlighter != null)
                highlighter.Clear();
        }
    }
}
