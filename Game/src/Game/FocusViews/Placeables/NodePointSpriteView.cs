/*
 * Copies the sprite, colour and rotation of a NodePointSpritePlaceable onto its SpriteRenderer
 * once, when the placeable is assigned. Later changes to Rotation are not applied.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class NodePointSpriteView : BoardPlaceable
    {
        [SerializeField] private SpriteRenderer spriteRenderer;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            // Throws InvalidCastException if given any other placeable type.
            var nodePointSpritePlaceable = ((NodePointSpritePlaceable) placeable);
            spriteRenderer.sprite = nodePointSpritePlaceable.Sprite;
            spriteRenderer.color = nodePointSpritePlaceable.Color;
            spriteRenderer.transform.rotation = nodePointSpritePlaceable.Rotation;
        }
    }
}
