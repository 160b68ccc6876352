/*
 * Exposes an Image as a Colorable: CurrentColor reads and writes the image colour, the default is
 * its colour at construction, and the alternative is the shared highlight.
 */
using Game.Board;
using UnityEngine;
using UnityEngine.UI;
using UIElements;

namespace Game.Hud
{
	public class ColorableImage : Colorable
	{
		private readonly Image image;

		private Colors Colors { get; }

		public ColorableImage(Image image, Colors colors)
		{
			this.image = image;
			Colors = colors;
			DefaultColor = image.color;
		}

		public Color CurrentColor
		{
			get => image.color;
			set => image.color = value;
		}

		public Color DefaultColor { get; }

		public Color AlternativeColor => Colors.HighlightedColor;
	}
}
