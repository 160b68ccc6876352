/*
 * Decorative diamond whose Size sets its uniform scale at 0.3 per unit and whose fill colour comes
 * from the shared Colors; SavedDiamond snapshots its size and world position for saving.
 */
using System;
using Game.Board;
using Game.Context;
using UnityEngine;

namespace Game.Decoration {
	public class Diamond : MonoBehaviour {
		public int Size;
		public SpriteRenderer Fill;
		public Colors Colors;
		public Vector3 targetScale;
		public Color targetColor;

		public int MaxSize = 7;

		private void Awake()
		{
			Colors = Ctx.Deps.Colors;
			targetColor = Colors.DiamondsDefaultColor;
		}

		public void SetFillColor(Color color) {
			Fill.color = color;
		}
		
		/// <summary>
		/// Ignores a repeat of the current size or any size above MaxSize. For example, size 3
		/// gives a scale of 0.9.
		/// </summary>
		public void SetSize(int size) {
			if (Size == size) {
				return;
			}
			if (size > MaxSize) {
				return;
			}
			targetScale = Vector3.one;
			Size = size;
			transform.localScale = targetScale * (Size*0.3f);
		}

		[Serializable]
		public class SavedDiamond {
			public readonly int Size;
			public readonly Vector3 Position;
			private SavedDiamond() {}
			public SavedDiamond(Diamond diamond) {
				Size = diamond.Size;
				Position = diamond.transform.position;
			}
		}
	}
}
