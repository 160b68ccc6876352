/*
 * Drives a text-based indicator's color. It tweens to the new value with DOTween over half a
 * second whenever ShownColor changes, and reapplies the current color on each enable, also in edit
 * mode.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace UIElements
{
    [ExecuteInEditMode]
    public class LEDIndicator : MonoBehaviour
    {
        public Color ShownColor
        {
            get { return shownColor; }
            set
            {
                // Setting the same color returns early, so no new tween is started.
                if (value == shownColor)
                {
                    return;
                }
                shownColor = value;
                ShownColorChanged();
            }
        }

        private const float ColorChangeSpeed = .5f;
        [SerializeField]
        TextMeshProUGUI indicator;

        [SerializeField]
        private Color shownColor;

        private void OnEnable()
        {
            ShownColorChanged();
        }

        private void ShownColorChanged()
        {
            indicator.DOColor(ShownColor, ColorChangeSpeed).Play();
        }
    }
}
