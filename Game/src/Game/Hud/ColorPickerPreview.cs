/*
 * Shows a picked colour in a preview image and opens a colour-picker modal seeded with that
 * colour; if no modal is created, nothing happens. When the modal returns a different colour, the
 * preview updates, the options page refreshes its accessibility settings, and a colour-preference
 * event is raised.
 */
using Game.Context;
using Game.Hud.MainMenu.Pages;
using Game.Hud.Modals;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
	public class ColorPickerPreview : MonoBehaviour
	{
		public Image colorPreview;
		public Color pickedColor;
		private OptionsPage optionsPage;

		public void Init(OptionsPage optionsPage, Color initialColor)
		{
			this.optionsPage = optionsPage;
			UpdateColor(initialColor);
		}

		public void PickColor()
		{
			var modal = ModalDialogUiController.CreateCustom<ColorPickerModal>();

			modal?.Show(pickedColor, FinishColorPicking);
		}

		public void UpdateColor(Color newColor)
		{
			pickedColor = newColor;
			colorPreview.color = newColor;
		}

		private void FinishColorPicking(Color finalColor)
		{
			if (finalColor == pickedColor)
			{
				return;
			}

			UpdateColor(finalColor);
			optionsPage?.UpdateAccessibilitySettings();
			Ctx.Deps.EventManager.TriggerColorPreferenceChanged();
		}
	}
}
