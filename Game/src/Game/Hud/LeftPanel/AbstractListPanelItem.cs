/*
 * Base view for one row of a left-panel list, holding the item it shows and tinting its
 * background. A row uses a legacy Button, whose normal color is rewritten, or an ObjectButton,
 * whose state is switched, or both. SetItem, Highlight and ClearHighlight keep the highlighted
 * flag and the ObjectButton in step, then call RefreshBackgroundColor. FocusHighlight plays a
 * short flash through DOTween, and OnDestroy kills both tween fields so no tween outlives the row.
 */
using Game.Board;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.InputSystem;

namespace Game.Hud.LeftPanel {
	public abstract class AbstractListPanelItem<TItem> : Controller.AbstractUiView {
		public TItem Item;					// Item to be displayed

		public bool ColorEven;				// If we should alternate background color of even items

		protected bool Even;

        protected Colors Colors;

        [System.Obsolete("Old ui")]
		protected Button ButtonBg;

        protected ObjectButton ObjectButton;
        private Color originalButtonColor;
        public bool Managed = true;

        private bool highlighted;
		
		private Tween highlightTweenOld;
		private Sequence highlightTween;

		/// <summary>
		/// Captures the Button's normal color once, so RefreshBackgroundColor can return to it
		/// after a highlight or alternate tint.
		/// </summary>
		protected override void Awake() {
			base.Awake();

			ButtonBg = GetComponentInChildren<Button>();
            ObjectButton = GetComponentInChildren<ObjectButton>();
            Colors = Context.Ctx.Deps.Colors;
			
			if(ButtonBg != null) {
				var buttonColors = ButtonBg.colors;
				originalButtonColor = buttonColors.normalColor;
			}
		}

		
		private void OnDestroy() {
			highlightTweenOld?.Kill();
			highlightTween?.Kill();
		}

		/// <summary>
		/// Rebinding a row drops any highlight first, so a reused row starts plain.
		/// </summary>
		public virtual void SetItem(TItem item, bool even) {
			Item = item;
			Even = even;
            highlighted = false;
            if (ObjectButton != null)
            {
                ObjectButton.ClearHighlight();
            }
            RefreshBackgroundColor();
		}

        // Recalculates background color.
        public virtual void RefreshBackgroundColor() {
            
	        // Without a legacy Button or Colors there is no background to tint; ObjectButton rows
	        // rely on their own state instead.
	        if (ButtonBg == null || Colors == null)
		        return;

			if(highlighted) {
				SetColor(Colors.UiTableHighlightColor);
				return;
			}
			
			// Highlight wins over striping; e.g. with ColorEven true, an even row gets
			// UiTableAlternateColor and an odd row the captured original color.
			SetColor(ColorEven && Even ? Colors.UiTableAlternateColor : originalButtonColor);
        }

		public void SetColor(Color color) {
			if(ButtonBg == null)
				return;
			var buttonColors = ButtonBg.colors;
			buttonColors.normalColor = color;
			ButtonBg.colors = buttonColors;
		}

		public virtual void Highlight() {
			if(highlighted)
				return;
			
			highlighted = true;
            if (ObjectButton != null)
            {
                ObjectButton.Highlight();
            }
            
            RefreshBackgroundColor();
		}

		public virtual void ClearHighlight() {
			if(!highlighted)
				return;
			
			highlighted = false;
            if (ObjectButton != null)
            {
                ObjectButton.ClearHighlight();
            }
			RefreshBackgroundColor();
		}

		// Only suitable when highlighted is permanently true.
		// If highlighted should be set to false after some time, the ClearHighlight callback should be a different function.
		public void FocusHighlight() {
			if(ButtonBg != null) {
				var buttonBgColors = ButtonBg.colors;
				highlightTweenOld?.Complete();
				// From() makes the color start at UiSecondaryColor and ease back over 2 seconds to
				// the color read when the tween is built.
				highlightTweenOld = DOTween.To(() => buttonBgColors.normalColor, value => {
					buttonBgColors.normalColor = value;
					ButtonBg.colors = buttonBgColors;
				}, Colors.UiSecondaryColor, 2).From();
				highlightTweenOld?.Restart(true);
				return;
			}
			
			// Rows without a legacy Button get a Sequence instead: Highlighted at 0 s, back to
			// Default at 1 s; OnKill clears the field once the sequence ends or is killed.
			highlightTween?.Complete();
			highlightTween = DOTween.Sequence()
            .InsertCallback(0, () => ObjectButton.ButtonState = CustomButtonState.Highlighted) // On
            .InsertCallback(1, () => ObjectButton.ButtonState = CustomButtonState.Default) // Off
			.OnKill(() => highlightTween = null);
			highlightTween?.Play();
		}
	}
}
