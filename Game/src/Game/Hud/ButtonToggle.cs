/*
 * Recolours the toggle's image every frame: the shared highlight colour when on, otherwise the
 * toggle's normal or disabled colour, depending on whether it is interactable.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class ButtonToggle : MonoBehaviour
    {
        public Toggle Toggle;
        private void Update()
        {
            Toggle.image.color = Toggle.isOn ? 
                Ctx.Deps.Colors.HighlightedColor : 
                Toggle.interactable ? 
                    Toggle.colors.normalColor : 
                    Toggle.colors.disabledColor;
        }
    }

}
