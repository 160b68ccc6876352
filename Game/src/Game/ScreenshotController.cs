/*
 * Renders the main camera off-screen into a render texture and reads the pixels back, either
 * saving a JPG file or returning a sprite. imgWidth, imgHeight and currentCamera are overwritten
 * by every call, and each call restores the camera's target texture to null.
 */
using System.IO;
using Game.Controller;
using UnityEngine;
using UnityEngine.Rendering;

namespace Game
{
    public class ScreenshotController : AbstractController, IScreenshotController
    {
        [SerializeField] private Volume blurVolume;

        private int imgWidth;

        private int imgHeight;

        private Camera currentCamera;

        /// <summary>
        /// The size comes from the explicit width and height, or else from the screen size times
        /// ratio. For example, a 1920x1080 screen at ratio 0.5 gives 960x540.
        /// </summary>
        public void CaptureScreenshot(string fileName, float ratio = 1f, int? captureWidth = null,
            int? captureHeight = null)
        {
            currentCamera = Camera.main;
            imgWidth = captureWidth ?? (int)(Screen.width * ratio);
            imgHeight = captureHeight ?? (int)(Screen.height * ratio);
            RenderTexture rt = new RenderTexture(imgWidth, imgHeight, 24, RenderTextureFormat.ARGB32);
            rt.antiAliasing = 4;
            currentCamera.targetTexture = rt;
            var enabled = blurVolume.enabled;
            // The blur volume is off only during Render and is then restored to its previous
            // state.
            blurVolume.enabled = false; // Disable blur before screenshot
            currentCamera.Render();
            blurVolume.enabled = enabled; // Reset blur
            Texture2D screenShot = new Texture2D(imgWidth, imgHeight, TextureFormat.RGB24, false);
            // ReadPixels copies from the active render texture, so this must be set before the
            // read.
            RenderTexture.active = rt;
            screenShot.ReadPixels(new Rect(0, 0, imgWidth, imgHeight), 0, 0, false);

            // encode to PNG compresses the image a lot, so does screenshot.Compress, but screenshot.Compress does not result in a good looking screenshot
            var bytes = screenShot.EncodeToJPG();
            Destroy(screenShot);

            // Writes the JPG bytes to fileName, replacing any existing file.
            File.WriteAllBytes(fileName, bytes);
            RenderTexture.active = null;
            rt.Release();
            Destroy(rt);
            currentCamera.targetTexture = null;
        }

        public Sprite CaptureScreenshotAsSprite()
        {
            currentCamera = Camera.main;
            // Always use 1080p quality for preview
            imgWidth = 1920;
            imgHeight = 1080;
            RenderTexture rt = new RenderTexture(imgWidth, imgHeight, 24, RenderTextureFormat.ARGB32);
            currentCamera.targetTexture = rt;
            RenderTexture.active = rt;
            currentCamera.Render();
            Texture2D screenShot = new Texture2D(imgWidth, imgHeight, TextureFormat.RGB24, false);
            screenShot.ReadPixels(new Rect(0, 0, imgWidth, imgHeight), 0, 0);
            screenShot.Apply();

            // The sprite keeps using the texture with its pivot at the bottom-left, so the texture
            // is not destroyed here.
            Sprite sprite = Sprite.Create(screenShot, new Rect(0, 0, imgWidth, imgHeight), new Vector2(0, 0));

            // Cleanup
            RenderTexture.active = null;
            rt.Release();
            Destroy(rt);
            currentCamera.targetTexture = null;

            return sprite;
        }
    }
}
