/*
 * Captures the screen to a named file, with an optional ratio and pixel size, or returns the
 * capture as a Sprite.
 */
using UnityEngine;

namespace Game
{
  public interface IScreenshotController
  {
    void CaptureScreenshot(string fileName, float ratio = 1.0f, int? captureWidth = null, int? captureHeight = null);

    Sprite CaptureScreenshotAsSprite();
  }
}
