/*
 * Shows a color picker set to a starting color; Accept passes the picked color to the stored
 * callback and closes, Cancel closes without calling it.
 */
using System;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class ColorPickerModal : AbstractModal
    {
        public CUIColorPicker colorPicker;

        private Action<Color> onFinish;

        public void Show(Color startingColor, Action<Color> onFinish)
        {
            colorPicker.Init(startingColor);
            this.onFinish = onFinish;
            base.Show();
        }

        public void AcceptClicked()
        {
            onFinish(colorPicker.Color);
            Hide();
        }

        public void CancelClicked()
        {
            Hide();
        }
    }
}
