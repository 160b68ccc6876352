/*
 * View component that highlights its placeable on hover and keeps it highlighted while it is
 * selected, through the highlight controller. Hover and selection each hold their own highlighter
 * handle, so clearing one does not remove the other. Refresh compares the model's Selected flag
 * with wasSelected, so OnSelect and OnDeselect run once per change rather than on every refresh.
 * Clicks drop the hover highlight and are passed on to the model.
 */
using Game.Board;
using Game.Context;
using Game.Hud;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Items
{
    public class BoardSelectablePlaceable : BoardPlaceable, IFocusable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        private bool wasSelected;
    
        private ISelectablePlaceable selectablePlaceable;

        private Highlighter highlighter;
        
        private Highlighter temporalHighlighter;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // Cached for Refresh and the pointer handlers; the cast throws if the model is not
            // selectable.
            selectablePlaceable = (ISelectablePlaceable)placeable;
        }

        public override void Refresh()
        {
            base.Refresh();
            if (selectablePlaceable.Selected)
            {
                if (!wasSelected) OnSelect();
                wasSelected = true;
                
            }
            else
            {
                if (wasSelected) OnDeselect();
                wasSelected = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            // Selected items already carry the selection highlight, so hover adds none.
            if (selectablePlaceable.Selected) return;
            temporalHighlighter = Ctx.Deps.HighlightController.Highlight(this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            if (selectablePlaceable.Selected) return;
            if (temporalHighlighter != null)
            {
                temporalHighlighter.Clear();
                temporalHighlighter = null;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clears the hover highlight before the click can change the selection; the null
            // eventData means overrides of OnPointerExit must not rely on it.
            OnPointerExit(null);
            selectablePlaceable.Clicked();
        }

        protected virtual void OnDeselect()
        {
            if (highlighter != null)
            {
                highlighter.Clear();
                highlighter = null;
            }            
        }

        protected virtual void OnSelect()
        {            
            // The guard stops a second highlighter being created and the first being lost.
            if (highlighter == null)
            {
                highlighter = Ctx.Deps.HighlightController.Highlight(this);
            }
        }

        public virtual Bounds GetBounds()
        {
            RectTransform rectTransform = TransformToHighlight();
            Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(rectTransform);
            Vector3 pos = rectTransform.TransformPoint(bounds.center);
            // Extents are transformed as a vector, so scale and rotation apply but position does
            // not; local extents (1,0.5,0) under scale 2 become (2,1,0), giving a world size of
            // (4,2,0).
            Vector3 size = rectTransform.TransformVector(bounds.extents);
            return new Bounds(pos, size * 2);
        }

        protected virtual RectTransform TransformToHighlight()
        {
            // Throws if this object has no RectTransform; subclasses can point at another
            // transform.
            return (RectTransform) transform;
        }
    }
}
