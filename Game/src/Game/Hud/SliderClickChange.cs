/*
 * Mirrors the slider value on each pointer press, flipping a 0–1 slider between its ends, so 0.3
 * becomes 0.7.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Game.Hud
{
    public class SliderClickChange : MonoBehaviour, IPointerDownHandler
    {
        public Slider Slider;

        // Respond to StandaloneInputModule Pointer Down
        public void OnPointerDown(PointerEventData eventData)
        {
            Slider.value = 1 - Slider.value;
        }
    }
}
