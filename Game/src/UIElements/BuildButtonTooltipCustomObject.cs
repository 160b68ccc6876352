/*
 * Holds the text, image and video references that a build button tooltip fills in; it has no
 * behaviour of its own.
 */
using Game.Hud.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
    public class BuildButtonTooltipCustomObject : MonoBehaviour
    {
        public TextMeshProUGUI TooltipNameText;
        public TextMeshProUGUI TooltipMoreInfoText;
        public TextMeshProUGUI TooltipPriceText;
        public TextMeshProUGUI TooltipDescriptionTitleText;
        public TextMeshProUGUI TooltipDescriptionText;
        public Image TooltipImage;
        public Video TooltipVideo;
    }
}
