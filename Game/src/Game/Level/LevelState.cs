using System;
using MessagePack;

namespace Game.Level
{
    /// <summary>
    /// What a level script saves of itself (LevelScript.Save/Load). The Union keys go into saved
    /// data, so an existing key must never be reused.
    /// </summary>
    [Serializable]
    [Union(0, typeof(EmptyLevelState))]
    [Union(1, typeof(Campaign.SavedCampaign))]
    [Union(2, typeof(Waves.WavesLevel.WavesLevelScript.SavedWavesLevelState))]
    [Union(3, typeof(Prague.PragueScript.PragueState))]
    public abstract class LevelState
    {
    }
}
