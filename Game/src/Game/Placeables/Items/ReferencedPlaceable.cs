using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Placeables.Items
{
    /// <summary>
    /// A <see cref="Placeable"/> that has been part of the start-up up placeables. <br/>
    /// It allows to hold and remove placeables that are already on the scene.
    /// </summary>
    public class ReferencedPlaceable : AbstractPlaceable
    {
        public ReferencedPlaceable(BoardPlaceable boardPlaceable) : base(null)
        {
            BoardPlaceable = boardPlaceable;
            // Links back to the scene object so both sides refer to each other.
            boardPlaceable.SetPlaceable(this);
        }

        /// <summary>
        /// The object already exists in the scene, so nothing is loaded; it is returned as is.
        /// </summary>
        public override async Task<GameObject> GetGameObjectAsync(Transform parent)
        {
            return await Task.FromResult(BoardPlaceable.gameObject);
        }

        /// <summary>
        /// Sealed so subclasses cannot turn saving on; GetSavedState throws in every case.
        /// </summary>
        public sealed override bool ShouldBeSaved => false;
        
        public override SavedPlaceableState GetSavedState()
        {
            throw new ArgumentException("Saving of ReferencedPlaceable disabled"); 
        }
    }
}
