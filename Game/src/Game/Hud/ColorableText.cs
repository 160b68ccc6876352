/*
 * Exposes TextMeshPro text as a Colorable: CurrentColor reads and writes the text colour, the
 * default is its colour at construction, and the alternative is the shared highlight.
 */
using Game.Board;
using TMPro;
using UnityEngine;
using UIElements;

namespace Game.Hud
{
	public class ColorableText : Colorable
	{
		private readonly TextMeshProUGUI text;

		private Colors Colors { get; }

		public ColorableText(TextMeshProUGUI text, Colors colors)
		{
			this.text = text;
			Colors = colors;
			DefaultColor = text.color;
		}

		public Color CurrentColor
		{
			get => text.color;
			set => text.color = value;
		}

		public Color DefaultColor { get; }

		public Color AlternativeColor => Colors.HighlightedColor;
	}
}
