/*
 * Lets callers swap the sprite drawn by the referenced SpriteRenderer.
 */
using UnityEngine;

namespace Game.Placeables.Items
{
    public class BoardSpritePlaceable : BoardPlaceable
    {
        public SpriteRenderer SpriteRenderer;

        public void SetSprite(Sprite sprite)
        {
            SpriteRenderer.sprite = sprite;
        }
    }
}
