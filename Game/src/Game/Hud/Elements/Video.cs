/*
 * Element that loads a VideoClip by address from arguments[0] through Addressables into
 * VideoPlayer. Both borders are shown unless a second argument other than "1" is given. The load
 * handle is kept so Clear can release it, and Clear also detaches the clip and releases
 * RenderTexture.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Video;
using Utils;

namespace Game.Hud.Elements {
    public class Video : AbstractElement {
        public VideoPlayer VideoPlayer;
        public RenderTexture RenderTexture;
        public GameObject Border1;
        public GameObject Border2;
        
        private AsyncOperationHandle<VideoClip> handle;
        
        public override void InitElement(string[] arguments) {
            bool showPlatform = true;
            if (arguments.Length > 1) {
                showPlatform = arguments[1] == "1";
            }

            if (Border1 != null) {
                Border1.SetActive(showPlatform);
            }

            if (Border2 != null) {
                Border2.SetActive(showPlatform);
            }

            // The handle is stored because Clear releases this same handle.
            handle = Addressables.LoadAssetAsync<VideoClip>(arguments[0]);
            handle.Completed += AsyncUtils.CompletedCallback<VideoClip>(operationHandle => {
                if (VideoPlayer == null) {
                    // Happens with session restart, can't find the reason
                    return;
                }

                VideoPlayer.clip = operationHandle.Result;
            });
        }

        /// <summary>
        /// Detaches the clip before releasing the handle from InitElement, then frees the render
        /// texture's memory when one is assigned.
        /// </summary>
        public override void Clear() {
            VideoPlayer.clip = null;
            Addressables.Release(handle);
            if (RenderTexture != null) {
                RenderTexture.Release();
            }
        }
    }
}
