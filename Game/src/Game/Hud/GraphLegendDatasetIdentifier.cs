/*
 * One legend entry: SetIdentifier writes the dataset name to the text and tints the indicator
 * image with the dataset color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class GraphLegendDatasetIdentifier : MonoBehaviour {
        public Image colorIndicator;
        public TextMeshProUGUI datasetNameText;

        public void SetIdentifier(string datasetName, Color graphColor) {
            datasetNameText.text = datasetName;
            colorIndicator.color = graphColor;
        }
    }
}
