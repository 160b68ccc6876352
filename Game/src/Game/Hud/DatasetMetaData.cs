/*
 * Serializable pair of a dataset's display name and color, keying graph data and legend entries.
 */
using System;
using UnityEngine;

namespace Game.Hud {
    [Serializable]
    public struct DatasetMetaData {
        public string Name;
        public Color Color;

        public DatasetMetaData(string datasetName, Color datasetColor) {
            Name = datasetName;
            Color = datasetColor;
        }
    }
}
