/*
 * Positions a pooled cursor graphic around either a world object or a UI rect. The Focus overloads
 * compute padded bounds through UpdateBounds, choose the sprite or the UI image through Enable,
 * then Place moves and sizes the sprite. With a stored focusable, Update re-reads its bounds every
 * frame so the cursor follows it, and returns the cursor to the pool once that Unity object is
 * destroyed. Clear drops both stored references before pooling.
 */
using System;
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Controller;
using Pool;
using UnityEngine;

namespace Game.Hud
{
    /// <summary>
    /// Highlight element used as in-game cursor
    /// </summary>
    public class Highlighter : PooledObject
    {
        public SpriteRenderer SpriteRenderer;
        public UnityEngine.UI.Image Image;
        public Animator Animator;

        private readonly Vector2 minBoundsSize = new Vector2(20f, 20f);
        private readonly Vector3 plusBoundsSize = new Vector3(30, 30, 30);
        private readonly Vector3 correction = new Vector3(2, 1, 1);
        
        private Bounds bounds;
        private IFocusable focusable;

        private AbstractUiView parentUiView;

        /// <summary>
        /// Null whenever the game object is inactive in the hierarchy, otherwise the padded bounds
        /// last computed by UpdateBounds.
        /// </summary>
        public Bounds? Highlighted => gameObject.activeInHierarchy ? bounds : (Bounds?) null;

        private void Update()
        {
            // Keeps the UI image hidden while the view that owns the focused rect is not shown.
            if (parentUiView != null) Image.enabled = parentUiView.IsShown();
            
            if (focusable == null) return;
            UnityEngine.Object bounded = focusable as UnityEngine.Object;
            // The cast to object tests the raw reference, while Unity's overloaded == reports
            // destroyed objects as null, so this branch runs only for a focusable that has been
            // destroyed.
            if ((object) bounded != null && bounded == null)
            {
                Clear();
                return;
            }

            UpdateBounds(focusable.GetBounds());
            Place();
        }

        /// <summary>
        /// Focus highlighter on selected object
        /// </summary>
        /// <param name="focusable">object to be highlighted</param>
        public void Focus(IFocusable focusable)
        {
            this.focusable = focusable;
            // The focusable is stored so Update keeps tracking it; the Bounds overload below
            // places the cursor once from fixed bounds.
            UpdateBounds(focusable.GetBounds());
            Enable(false);
            Place();
        }

        /// <summary>
        /// Focus highlighter on given bounds
        /// </summary>
        /// <param name="bounds">object bounds</param>
        public void Focus(Bounds bounds)
        {
            UpdateBounds(bounds);
            Enable(false);
            Place();
        }

        public void SetSortingOrder(int order)
        {
            SpriteRenderer.sortingOrder = order;
        }
        
        public void Focus(RectTransform uiTransform)
        {
            Enable(true);

            var rect = Image.GetComponent<RectTransform>();

            rect.sizeDelta = uiTransform.sizeDelta;
            var size = rect.sizeDelta;
            // Each side is raised to at least 20, so a sizeDelta of (12, 40) gives (20, 40).
            size.x = size.x < minBoundsSize.x ? minBoundsSize.x : uiTransform.sizeDelta.x;
            size.y = size.y < minBoundsSize.y ? minBoundsSize.y : uiTransform.sizeDelta.y;
            rect.sizeDelta = size;
            transform.localPosition = uiTransform.rect.center;

            parentUiView = uiTransform.GetComponentInParent<AbstractUiView>();

            Animator.Play("FocusObjectHighlight");
        }

        /// <summary>
        /// Enables the object and which type of graphic
        /// </summary>
        /// <param name="ui">graphic for UI if true, else graphix for world</param>
        private void Enable(bool ui)
        {
            gameObject.SetActive(true);
            // Exactly one graphic is enabled: the sprite for world targets, the image for UI
            // targets.
            SpriteRenderer.enabled = !ui;
            Image.enabled = ui;
        }

        /// <summary>
        /// Updates coordinates of highlighter
        /// </summary>
        /// <param name="bounds">object bounds</param>
        private void UpdateBounds(Bounds bounds)
        {
            // Pads by 30 on every axis, then doubles x, so a size of (10, 4, 0) becomes (40, 34,
            // 30) and then (80, 34, 30), with x and y floored at 20.
            var size = bounds.size + plusBoundsSize;
            size.Scale(correction);

            size.x = size.x < minBoundsSize.x ? minBoundsSize.x : size.x;
            size.y = size.y < minBoundsSize.y ? minBoundsSize.y : size.y;

            bounds.size = size;
            this.bounds = bounds;
        }

        /// <summary>
        /// Moves the highlighter to shown position
        /// </summary>
        private void Place()
        {
            transform.position = bounds.center;
            SpriteRenderer.size = bounds.size;
            Animator.Play("FocusObjectHighlight");
        }

        public void Clear()
        {
            focusable = null;
            parentUiView = null;
            ReturnToPool();
        }

        //animates the highlighter briefly
        public void AnimateShort()
        {
            // Completes any running tween on the sprite transform first, so repeated punches start
            // from the settled scale.
            SpriteRenderer.transform.DOComplete();
            SpriteRenderer.transform.DOPunchScale(new Vector3(0.4f, 0.4f, 0.4f), 0.15f, 10, 1f).Play();
        }
    }
}
