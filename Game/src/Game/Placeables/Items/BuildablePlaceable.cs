/*
 * Model-side state of a buildable board item. It holds the VisualState that the board component
 * reads, derives the display colour from it, and turns pointer, deselect, hide and highlight calls
 * into a state change followed by Refresh. The board component is reached by casting
 * BoardPlaceable. Subclasses supply the name, the configure action and the click reactions, and
 * may override the default colour and the state restored after hover.
 */
using Game.Board;
using Game.Building;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Placeables.Items
{
    /// <summary>
    /// A default <see cref="Placeable"/> representation of <see cref="IModelObject"/> objects.
    /// </summary>
    public abstract class BuildablePlaceable<TModelObject> : ModelObjectPlaceable<TModelObject>
        where TModelObject : IModelObject
    {
        /// <summary>
        /// Represents the visibility state of this object.
        /// </summary>
        public VisualState State { get; set; }

        /// <inheritdoc cref="IBoardObject.BoardObjectColliderActive"/>
        public bool BoardObjectColliderActive =>
            !BuildableBoardPlaceable.IsCleared && (State != VisualState.Ghost && State != VisualState.Hidden);
        
        /// <summary>
        /// Fixed at false and not virtual, unlike HasConfiguration.
        /// </summary>
        public bool InteractableInFocusView => false;
        
        public virtual bool HasConfiguration => false;
        
        public IModelObject ModelObject => modelObject;

        public bool IsHovered { get; private set; }

        /// <summary>
        /// Base colour used whenever no state-specific colour applies; subclasses may replace it.
        /// </summary>
        protected virtual Color defaultColor => Ctx.Deps.Colors.FreeTrackColor;

        /// <summary>
        /// Without a palette it returns white; in Hidden it returns the default colour; with no
        /// model object it returns FreeTrackColor. Otherwise Selected and HighlightedForSelection
        /// get their own colours, and every other state gets the default.
        /// </summary>
        public virtual Color GetCurrentColor()
        {
            if (Ctx.Deps.Colors == null)
            {
                return Color.white;
            }
            var color = defaultColor;
            if (State == VisualState.Hidden)
            {
                return color;
            }
            if (ModelObject == null)
            {
                return Ctx.Deps.Colors.FreeTrackColor;
            }
            switch (State)
            {
                case VisualState.Selected:
                    color = Ctx.Deps.Colors.SemaphoreSelectedColor;
                    break;
                case VisualState.Hidden:
                    color = Ctx.Deps.Colors.NonActiveColor;
                    break;
                case VisualState.HighlightedForSelection:
                    color = Ctx.Deps.Colors.HighlightedColor;
                    break;
            }

            return color;
        }

        /// <summary>
        /// Direct cast of BoardPlaceable; a board object of another type throws.
        /// </summary>
        private BuildableBoardPlaceable<TModelObject> BuildableBoardPlaceable => (BuildableBoardPlaceable<TModelObject>) BoardPlaceable;

        /// <summary>
        /// Both uuid and modelObject may be null.
        /// </summary>
        public BuildablePlaceable([CanBeNull] string uuid, [CanBeNull] TModelObject modelObject, string address) : base(uuid, modelObject, address)
        {
        }

        /// <summary>
        /// Runs after the board object is placed, and marks that GameObject static.
        /// </summary>
        protected override void Interlink()
        {
            BuildableBoardPlaceable.gameObject.isStatic = true;
        }

        /// <summary>
        /// Reports this board object as hovered, then switches to the selection highlight.
        /// </summary>
        public void PointerEntered()
        {
            Ctx.Deps.EventManager.TriggerInteractableElementHovered(BuildableBoardPlaceable);
            IsHovered = true;
            State = VisualState.HighlightedForSelection;
            Refresh();
        }

        /// <summary>
        /// Passing null reports that no element is hovered; restoring the state is left to the
        /// overridable hook.
        /// </summary>
        public void PointerExited()
        {
            Ctx.Deps.EventManager.TriggerInteractableElementHovered(null);
            IsHovered = false;
            
            SetStateAfterPointerExit();
        }

        /// <summary>
        /// By default, the state returns to Normal even if it was Selected before the hover.
        /// </summary>
        protected virtual void SetStateAfterPointerExit()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public virtual void BoardObjectDeselected()
        {
            State = VisualState.Normal;
            Refresh();
        }

        public void HideBoardObject()
        {
            State = VisualState.Hidden;
            Refresh();
        }

        public void HighlightBoardObjectForSelection()
        {
            State = VisualState.HighlightedForSelection;
            Refresh();
        }

        /// <summary>
        /// Empty hooks; subclasses add click behaviour.
        /// </summary>
        public virtual void BoardObjectLeftClicked()
        {
        }

        public virtual void BoardObjectRightClicked()
        {
        }

        /// <summary>
        /// Both saving flags are on for every buildable placeable.
        /// </summary>
        public override bool ShouldBeSaved => true;
        public override bool ShouldBeInSavedMap => true;

        public abstract string Name { get; }
        public abstract void ConfigureAction();
    }
}
