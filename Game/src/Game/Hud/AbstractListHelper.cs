/*
 * Hands out rotating frame slots 0 to 19, so list panels refresh on staggered frames.
 */
using Game.Hud.LeftPanel;
using Utils;
using UnityEngine;

namespace Game.Hud
{
    public class AbstractListHelper
    {
        public const int MaxFrameCounter = 20;
        private static int UpdateFrameCounter;

        public static int NextUpdateFrame => UpdateFrameCounter++ % MaxFrameCounter;
    }
}
