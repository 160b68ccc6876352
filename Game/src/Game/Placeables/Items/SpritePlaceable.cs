/*
 * Spawns the shared sprite prefab, then loads a sprite by its address and hands it to the prefab's
 * BoardSpritePlaceable. The saved form stores the uuid and the sprite address, and Load rebuilds
 * an equivalent placeable from them.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Placeables.Items
{
    public class SpritePlaceable : AddressablePlaceable
    {
        public const string SpritePlaceableAddress = "Placeables/Sprite Placeable.prefab";
        private readonly string spriteAddress;

        public SpritePlaceable(string uuid, string spriteAddress) : base(SpritePlaceableAddress, uuid)
        {
            this.spriteAddress = spriteAddress;
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);
            // The sprite loads only after the board object exists, because the callback sets the
            // sprite on it.
            Utils.AsyncUtils.LoadAssetAsync<Sprite>(spriteAddress,
                spriteHandle => GetBoardObject<BoardSpritePlaceable>().SetSprite(spriteHandle.Result));
        }
        
        public override SavedPlaceableState GetSavedState()
        {
            return new SavedSpritePlaceable(this);
        }
        
        [Serializable]
        public class SavedSpritePlaceable : SavedAddressablePlaceable
        {
            private readonly string spriteAddress;

            /// <summary>
            /// Parameterless constructor for deserialisation.
            /// </summary>
            private SavedSpritePlaceable()
            {
            }

            public SavedSpritePlaceable(SpritePlaceable placeable) : base(placeable)
            {
                spriteAddress = placeable.spriteAddress;

            }
            
            /// <summary>
            /// A new SpritePlaceable is built from the stored uuid and address, so the sprite is
            /// loaded again after placement.
            /// </summary>
            public override IPlaceable Load()
            {
                return new SpritePlaceable(uuid, spriteAddress);
            }
        }
    }
}
