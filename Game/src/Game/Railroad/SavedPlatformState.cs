/*
 * Saved state for a platform; it stores and loads only the base node fields.
 */
using System;
using JetBrains.Annotations;

namespace Game.Railroad
{
    [Serializable]
    public class SavedPlatformState : SavedNodeState
    {
        protected SavedPlatformState()
        {
        }

        public SavedPlatformState(Platform platform) : base(platform)
        {
        }
    }
}
