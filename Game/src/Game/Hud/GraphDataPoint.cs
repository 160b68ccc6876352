/*
 * Switches a graph point's image between a fixed highlighted color and a default color set at
 * runtime. A point that is highlighted keeps that color until ClearHighlight runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class GraphDataPoint : MonoBehaviour
    {
        [SerializeField] private Image highlightableImage;
        [SerializeField] private Color highlightedColor;
        [SerializeField] private Tooltip tooltip;

        /// <summary>
        /// Stays default(Color), which is transparent black, until SetDefaultColor runs.
        /// </summary>
        private Color defaultColor;

        public Tooltip Tooltip => tooltip;

        public void Highlight()
        {
            highlightableImage.color = highlightedColor;
        }

        public void ClearHighlight()
        {
            highlightableImage.color = defaultColor;
        }

        public void SetDefaultColor(Color newDefaultColor)
        {
            defaultColor = newDefaultColor;

            // The image's current color is the only highlight state, so it is compared with
            // highlightedColor.
            if (highlightableImage.color == highlightedColor)
            {
                return;
            }

            highlightableImage.color = defaultColor;
        }
    }
}
