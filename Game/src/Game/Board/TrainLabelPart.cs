/*
 * Holds the text and image parts of a train label and applies text, icon, direction arrow, color
 * and sorting order to them. The direction icon's color is handed to a blinker while it blinks.
 */
using Game.Railroad;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Board
{
    public class TrainLabelPart : MonoBehaviour
    {
        public Canvas Canvas;
        public TextMeshProUGUI DirectionIcon;
        public TextMeshProUGUI ReportingNumber;
        public TextMeshProUGUI DestinationText;
        public TextMeshProUGUI StationText;
        public TextMeshProUGUI IconText;
        public Image Image;
        public Blinker TrainDirectionIconBlinker;

        public void SetReportingNumber(string text)
        {
            ReportingNumber.text = text;
        }

        public void SetDestinatinoText(string text)
        {
            DestinationText.text = text;
        }

        public void SetStationText(string text)
        {
            StationText.text = text;
        }

        public void SetOrder(int order)
        {
            Canvas.sortingOrder = order;
        }

        public void SetIcon(string icon)
        {
            IconText.text = icon;
        }

        public void SetDirection(RailroadDirection direction)
        {
            // Any direction other than East shows the west icon.
            if (direction == RailroadDirection.East)
            {
                DirectionIcon.text = TrainMetrics.DirectionEastIcon;
            }
            else
            {
                DirectionIcon.text = TrainMetrics.DirectionWestIcon;
            }
        }

        public void SetColor(Color color)
        {
            ReportingNumber.color = color;
            DestinationText.color = color;
            StationText.color = color;
            Image.color = color;
            IconText.color = color;
            // While blinking, the direction icon keeps the blinker's color.
            if (!TrainDirectionIconBlinker.IsBlinking)
            {
                DirectionIcon.color = color;
            }
        }

        public void EnsureBlinking(Color color)
        {
            TrainDirectionIconBlinker.EnsureBlinking(color);
        }

        public void EnsureNotBlinking()
        {
            TrainDirectionIconBlinker.EnsureNotBlinking();
        }

        /// <summary>
        /// The short variant shows only the reporting number, clearing destination, station text
        /// and icon.
        /// </summary>
        public void SetShortVariant(string text)
        {
            ReportingNumber.text = text;
            this.DestinationText.text = "";
            StationText.text = "";
            SetIcon("");
        }
    }
}
