/*
 * Spreads coroutines over frames. A caller marks the current frame as used, then waits at end of
 * frame until the frame count differs from the shared usedFrame. It then claims that frame, which
 * pushes other waiters back further.
 */
using System.Collections;
using UnityEngine;

namespace Utils
{
    public static class FrameUtils
    {
        private static int usedFrame;

        public static IEnumerator WaitForOwnFrame()
        {
            MarkFrameUsed();
            while (Time.frameCount == usedFrame)
            {
                yield return new WaitForEndOfFrame();
            }

            MarkFrameUsed();
        }

        private static void MarkFrameUsed()
        {
            usedFrame = Time.frameCount;
        }
    }
}
