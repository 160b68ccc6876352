using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    /// <summary>
    /// Image and texture display component
    /// </summary>
    [ExecuteInEditMode]
    public class ImageView : MonoBehaviour
    {
        /// <summary>
        /// Image used when no texture is given
        /// </summary>
        public Texture2D DefaultTexture;

        public RawImage Image;
        public AspectRatioFitter AspectRatioFitter;

        private void OnRectTransformDimensionsChange()
        {
            Refresh();
        }

        /// <summary>
        /// Fits image to current texture
        /// </summary>
        public void Refresh()
        {
            // Called from OnRectTransformDimensionsChange, and also runs in edit mode through
            // ExecuteInEditMode.
            Image.gameObject.SetActiveWithCheck(true);

            if (Image.texture == null)
            {
                Image.texture = DefaultTexture;
            }

            // With neither a texture nor a default one, the fitter is left unchanged.
            if (Image.texture == null) return;

            float width = Image.texture.width;
            float heigth = Image.texture.height;

            // A 1920x1080 texture gives an aspect ratio of about 1.78.
            AspectRatioFitter.aspectRatio = width / heigth;
            Image.texture.wrapMode = TextureWrapMode.Clamp;
        }
    }
}
