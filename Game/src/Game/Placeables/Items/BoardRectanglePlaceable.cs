/*
 * Sizes and positions a sprite view from a rectangle model; the cast throws if any other placeable
 * type is given.
 */
using UnityEngine;

namespace Game.Placeables.Items
{
    public class BoardRectanglePlaceable : BoardPlaceable
    {
        [SerializeField]
        private SpriteRenderer SpriteRenderer;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            RectanglePlaceable rectanglePlaceable = (RectanglePlaceable) placeable;
            transform.position = rectanglePlaceable.Center;
            SpriteRenderer.size = rectanglePlaceable.Size;
        }

    }
}
