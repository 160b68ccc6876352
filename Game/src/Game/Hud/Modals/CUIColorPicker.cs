/*
 * Binds three sliders to the red, green and blue of one colour and mirrors it in an optional
 * preview image; the sliders never change alpha, so it keeps whatever the last colour set in code
 * had.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Modals
{
    /// <summary>
    /// Colour picker with one slider per channel (0 to 1) and a preview of the picked colour.
    /// </summary>
    public class CUIColorPicker : MonoBehaviour
    {
        [SerializeField] private Slider redSlider;
        [SerializeField] private Slider greenSlider;
        [SerializeField] private Slider blueSlider;
        [SerializeField] private Image preview;

        private Color color = Color.white;

        public Color Color
        {
            get => color;
            set
            {
                color = value;
                // SetValueWithoutNotify stops these assignments from calling SetChannel back while
                // the colour is being set in code.
                redSlider.SetValueWithoutNotify(value.r);
                greenSlider.SetValueWithoutNotify(value.g);
                blueSlider.SetValueWithoutNotify(value.b);
                UpdatePreview();
            }
        }

        private void Awake()
        {
            redSlider.onValueChanged.AddListener(value => SetChannel(0, value));
            greenSlider.onValueChanged.AddListener(value => SetChannel(1, value));
            blueSlider.onValueChanged.AddListener(value => SetChannel(2, value));
        }

        public void Init(Color startingColor)
        {
            Color = startingColor;
        }

        /// <summary>
        /// Channel 0 is red, 1 is green and any other value is blue; only that channel of the
        /// stored field changes.
        /// </summary>
        private void SetChannel(int channel, float value)
        {
            switch (channel)
            {
                case 0:
                    color.r = value;
                    break;
                case 1:
                    color.g = value;
                    break;
                default:
                    color.b = value;
                    break;
            }

            UpdatePreview();
        }

        private void UpdatePreview()
        {
            if (preview != null)
            {
                preview.color = color;
            }
        }
    }
}
