using UnityEngine;

namespace Game.Placeables
{
    /// <summary>
    /// Placeable implementing this interface will be able to build lod2 sprite renderers in world space.
    /// LodSpriteHolder is initialized from PlaceableController.PlaceTask.
    /// </summary>
    public interface ILodSpriteHolder
    {
        /// <summary>
        /// Returns as a small as possible Sprite version of the gameobject in the build mode. Preferably loaded from addressable.
        /// </summary>
        Sprite Lod2Sprite { get; }

        /// <summary>
        /// Use it to mirror the sprite. Setting it to forward in object space will mirror it on the Z axis.
        /// </summary>
        Quaternion SpriteRotation { get; }
    }
}
