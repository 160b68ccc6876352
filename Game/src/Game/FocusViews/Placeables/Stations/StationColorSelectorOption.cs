/*
 * One swatch in the station colour row: it shows a pool colour, switches its selection visuals and
 * reports its pool index through the callback given by SetColor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game.FocusViews.Placeables.Stations
{
    public class StationColorSelectorOption : MonoBehaviour
    {
        [SerializeField]
        private GameObject selectionContent;
        [SerializeField]
        private GameObject selectionGlow;
        [SerializeField]
        private GameObject buttonBorder;
        [SerializeField] 
        private Image stationColorImage;
        
        private Action<int> colorSelectedCallback;
        private int displayedStationColorIndex;

        public void SetColor(Color stationColor, Action<int> colorSelectedCallback, int displayedStationColorIndex)
        {
            stationColorImage.color = stationColor;
            this.colorSelectedCallback = colorSelectedCallback;
            this.displayedStationColorIndex = displayedStationColorIndex;
            // A new option starts deselected, and the selector selects it afterwards if needed.
            Deselect();
        }

        public void Select()
        {
            // Select turns on the content and the glow but leaves the border as it is, while
            // Deselect also hides the border.
            selectionContent.SetActiveWithCheck(true);
            selectionGlow.SetActiveWithCheck(true);
        }

        public void Deselect()            
        {
            selectionContent.SetActiveWithCheck(false);
            selectionGlow.SetActiveWithCheck(false);
            buttonBorder.SetActiveWithCheck(false);
        }

        public void ColorSelected()
        {
            // Passes the stored pool index to the callback; SetColor must have run first, or the
            // callback is null.
            colorSelectedCallback.Invoke(displayedStationColorIndex);
        }
    }
}
