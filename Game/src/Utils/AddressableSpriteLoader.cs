using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Utils
{
    /// <summary>
    /// Loads a Sprite from an asset reference to that sprite.
    /// When another attached component reacts to the loading of the sprite, place it above <see cref="AddressableSpriteLoader"/> on the gameobject.
    /// That way it receives the <c>awake</c> event before the sprite is being loaded.
    /// </summary>
    public class AddressableSpriteLoader : MonoBehaviour
    {
        public AssetReferenceSprite spriteToLoad;

        private SpriteRenderer spriteRenderer;
        private bool spriteLoading;

        void Start()
        {
            LoadSpriteAsync();
        }

        private void LoadSpriteAsync()
        {
            // Looks up the renderer lazily. The load is skipped if a sprite is already set or one
            // is already loading.
            if (!spriteRenderer)
            {
                spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            }
            if (spriteRenderer.sprite == null && !spriteLoading)
            {
                // Assigning a sprite can reset the renderer size, so the size from before the load
                // is put back afterwards.
                Vector2 originalSize = spriteRenderer.size;
                spriteLoading = true;
                // If the load fails, spriteLoading stays true, so no later load is attempted.
                spriteToLoad
                    .LoadAssetAsync().Completed += AsyncUtils.CompletedCallback<Sprite>(operationHandle =>
                {
                    spriteRenderer.sprite = operationHandle.Result;
                    spriteRenderer.size = originalSize;
                    spriteLoading = false;
                });
            }
        }
    }
}
