/*
 * Places a copy of a model object's LOD2 sprite at that object's board position, using the
 * sprite's rotation. An explicit colour is optional; without one, the highlighted colour is used.
 * NodePointSpriteView applies these values to its SpriteRenderer.
 */
using Game.Board;
using Game.Building;
using Game.Placeables;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class NodePointSpritePlaceable : Game.Placeables.Items.AddressablePlaceable, Game.Placeables.IAutoPositionPlaceable,
        Game.Placeables.IFocusViewCollisionStaticPlaceable
    {
        public Sprite Sprite;

        /// <summary>
        /// The fallback is resolved on every read, so a placeable without its own colour follows
        /// whatever the highlighted colour is when read.
        /// </summary>
        public Color Color =>
            color ?? Context.Ctx.Deps.Colors.HighlightedColor;

        private readonly Color? color;

        public NodePointSpritePlaceable(IModelObject spriteHolder, Color color)
            : this(spriteHolder)
        {
            this.color = color;
        }

        public NodePointSpritePlaceable(IModelObject spriteHolder)
            : this()
        {
            // The board object must implement ILodSpriteHolder; otherwise the cast yields null and
            // the next line throws.
            var nodePoint = spriteHolder.BoardObject as ILodSpriteHolder;
            Sprite = nodePoint.Lod2Sprite;
            Rotation = nodePoint.SpriteRotation;
            // The position is captured once, so later moves of the board object do not move this
            // sprite.
            PlacingPosition = spriteHolder.BoardObject.Position;
        }

        private NodePointSpritePlaceable() : base("Assets/Prefabs/Placeables/Focus Views/Node Point Sprite View.prefab")
        {
        }

        public Vector3 PlacingPosition { get; }
        public Quaternion Rotation { get; set; }
    }
}
