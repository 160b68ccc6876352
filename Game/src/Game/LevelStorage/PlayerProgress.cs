using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.LevelStorage
{
    [Serializable]
    public class PlayerProgress
    {
        /// <summary>
        /// The per-level fields in LevelProgress use sentinels: -1 means no score recorded, and 0
        /// ticks means the completion time is unknown.
        /// </summary>
        public int Version = 1;
        public Dictionary<string, LevelProgress> Levels = new();
        public List<string> FinishedLevels;
        public Dictionary<string, MapMeta> Maps = new();
    }

    [Serializable]
    public class LevelProgress
    {
        /// <summary>
        /// The -1 default lets any real score, including 0, win a merge.
        /// </summary>
        public int Score = -1;
        public string StarUnlockOrder;
        public bool DiamondUnlocked;

        /// <summary>Best endless-mode score. -1 when never played.</summary>
        public int EndlessScore = -1;

        // UTC ticks of last completion we saw (0 if unknown).
        public long LastFinishedTicks;

        /// <summary>Latest endless-mode run snapshot embedded as a JSON string.</summary>
        public string EndlessJson;

        /// <summary>Latest Waves-mode run snapshot embedded as a JSON string.</summary>
        public string WavesJson;
    }

    [Serializable]
    public class MapMeta
    {
        // Optional: free action identifier (e.g. "favorite" | "unfavorite")
        public string LastMapAction;

        /// <summary>Contest participation snapshot as a JSON string. Null when the map has never been
        /// joined to a contest.</summary>
        public string ContestJson;
    }
}
