/*
 * Saved placeable for the rectangle prefab that carries a centre point and a size, fixed at
 * construction.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class RectanglePlaceable : AddressablePlaceable
    {
        public readonly Vector3 Center;
        
        public readonly Vector2 Size;

        public RectanglePlaceable([NotNull] Vector3 center,[NotNull] Vector2 size) : base("Placeables/Rectangle.prefab")
        {
            Center = center;
            Size = size;
        }

        public override bool ShouldBeSaved => true;
    }
}
