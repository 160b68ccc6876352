/*
 * Element that loads a sprite by address from arguments[0] into Image. It shows both borders
 * unless a second argument other than "1" is given. Clear does nothing.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Elements {
    public class SingleImage : AbstractElement {
        public Image Image;
        public GameObject Border1;
        public GameObject Border2;
        
        public override void InitElement(string[] arguments) {
            bool showPlatform = true;
            if (arguments.Length > 1) {
                showPlatform = arguments[1] == "1";
            }

            Border1.gameObject.SetActive(showPlatform);
            Border2.gameObject.SetActive(showPlatform);
            
            // The sprite is set in the callback once the asynchronous load completes, so Image
            // stays unchanged until then.
            AsyncUtils.LoadAssetAsync<Sprite>(arguments[0], operationHandle => { Image.sprite = operationHandle.Result; });
        }

        public override void Clear() {
        }
    }
}
