/*
 * Exposes a multi-target button as a Colorable whose default is the button's normal colour at
 * construction. Setting CurrentColor to exactly the highlight colour highlights the button; any
 * other value clears the highlight and makes CurrentColor read back as the default.
 */
using Game.Board;
using UnityEngine;
using UIElements;

namespace Game.Hud
{
	public class ColorableButton : Colorable
	{
		private readonly MultiTargetButton button;
		private readonly Colors colors;
		private bool highlighted;

		public ColorableButton(MultiTargetButton button, Colors colors)
		{
			this.button = button;
			this.colors = colors;
			DefaultColor = button.colors.normalColor;
		}

		public Color CurrentColor
		{
			get => highlighted ? AlternativeColor : DefaultColor;
			set
			{
				if (value == AlternativeColor)
				{
					highlighted = true;
					button.Highlight();
				}
				else
				{
					highlighted = false;
					button.ClearHighlight();
				}
			}
		}

		public Color DefaultColor { get; }

		public Color AlternativeColor => colors.HighlightedColor;
	}
}
