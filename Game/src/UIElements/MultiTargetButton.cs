/*
 * Two Selectable subclasses tint a whole array of graphics instead of a single target graphic.
 * Each keeps a sticky highlight flag that overrides the colour the current state would give. The
 * button adds a right-click event, raised from OnPointerClick after the base click handling has
 * run. The toggle is marked obsolete and can act as a button whose on-state shows the highlighted
 * colour. In both, Highlight and ClearHighlight set the flag and re-run DoStateTransition
 * instantly, which passes the final colour to StartColorTween to cross-fade every graphic.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace UIElements
{
	public class MultiTargetButton : Button, IPointerClickHandler
	{
		/// <summary>
		/// FormerlySerializedAs lets scenes and prefabs saved with the old field name still load
		/// their right-click listeners into this field.
		/// </summary>
		[FormerlySerializedAs("onRightClick")]
		[SerializeField] private ButtonClickedEvent m_OnRightClick = new ButtonClickedEvent();

		/// <summary>
		/// These graphics are tinted together on every state transition. If the array is null or
		/// empty, StartColorTween returns early and no tint is applied.
		/// </summary>
		[SerializeField]public Graphic[] m_TargetGraphics;
		/// <summary>
		/// Highlight sets this and ClearHighlight clears it. While it is true, DoStateTransition
		/// uses highlightedColor whatever the actual state is.
		/// </summary>
		private bool selected;

		public ButtonClickedEvent onRightClick
		{
			get { return m_OnRightClick; }
			set { m_OnRightClick = value; }
		}

		public override void OnPointerClick(PointerEventData eventData)
		{
			// Unity's Button only reacts to left clicks here, so a right click passes through the
			// base call untouched and only reaches AltPress.
			base.OnPointerClick(eventData);

			if (eventData.button != PointerEventData.InputButton.Right)
				return;

			AltPress();
		}

		private void AltPress()
		{
			// Right clicks use the same guard as left clicks, so an inactive or non-interactable
			// button ignores them.
			if (!IsActive() || !IsInteractable())
				return;

			UISystemProfilerApi.AddMarker("Button.onRightClick", this);
			m_OnRightClick.Invoke();
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			// Transitions on objects that are inactive in the hierarchy start no tween at all.
			if (!gameObject.activeInHierarchy)
				return;

			// White is kept when the component itself is disabled. A disabled, unselected button
			// therefore tweens to white multiplied by colorMultiplier.
			Color tintColor = Color.white;
			if (enabled)
			{
				switch (state)
				{
					case SelectionState.Normal:
						tintColor = colors.normalColor;
						break;
					case SelectionState.Highlighted:
						tintColor = colors.highlightedColor;
						break;
					case SelectionState.Pressed:
						tintColor = colors.pressedColor;
						break;
					case SelectionState.Selected:
						tintColor = colors.selectedColor;
						break;
					case SelectionState.Disabled:
						tintColor = colors.disabledColor;
						break;
					default:
						tintColor = Color.black;
						break;
				}
			}
			// The flag wins over every state, so a highlighted button keeps highlightedColor even
			// while pressed or disabled.
			if (selected)
				tintColor = colors.highlightedColor;

			// Color times float scales all four channels. With colorMultiplier 2, a normal colour
			// of (0.4, 0.4, 0.4, 0.5) becomes (0.8, 0.8, 0.8, 1).
			StartColorTween(tintColor * colors.colorMultiplier, instant);
		}

		private void StartColorTween(Color targetColor, bool instant)
		{
			if (m_TargetGraphics == null || m_TargetGraphics.Length == 0)
				return;

			foreach (Graphic targetGraphic in m_TargetGraphics)
			{
				// An instant transition passes a zero duration so the colour snaps.
				// ignoreTimeScale keeps fades running while the time scale is zero, and useAlpha
				// fades alpha too.
				targetGraphic.CrossFadeColor(targetColor, instant ? 0 : colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
			}
		}

		public void Highlight()
		{
			// Only interactable buttons can be highlighted, while ClearHighlight has no guard and
			// always resets the flag.
			if (!IsInteractable())
				return;

			selected = true;
			DoStateTransition(currentSelectionState, true);
		}

		public void ClearHighlight()
		{
			selected = false;
			DoStateTransition(currentSelectionState, true);
		}

		public bool IsSelected()
		{
			return selected;
		}
	}

	[Obsolete("Replaced by new UI components")]
	public class MultiTargetToggle : Toggle
	{
		/// <summary>
		/// When true, the on-state is drawn in highlightedColor, and ValueChanged forces the Normal
		/// look while the toggle is off.
		/// </summary>
		public bool IsButton;

		[SerializeField]public Graphic[] m_TargetGraphics;
		private bool selected;

		/// <summary>
		/// Calls made through a MultiTargetToggle reference also refresh the tint. onValueChanged
		/// listeners are still not invoked.
		/// </summary>
		public void SetIsOnWithoutNotify(bool value)
		{
			bool oldValue = isOn;
			base.SetIsOnWithoutNotify(value);

			// The tint is refreshed only when the value really changed.
			if (oldValue != value)
				ValueChanged();
		}

		protected override void DoStateTransition(SelectionState state, bool instant)
		{
			if (!gameObject.activeInHierarchy)
				return;

			// Unlike the button, there is no check of enabled here, so a disabled component still
			// gets its state colour.
			Color tintColor;
			switch (state)
			{
				case SelectionState.Normal:
					tintColor = colors.normalColor;
					break;
				case SelectionState.Highlighted:
					tintColor = colors.highlightedColor;
					break;
				case SelectionState.Pressed:
					tintColor = colors.pressedColor;
					break;
				case SelectionState.Selected:
					tintColor = colors.selectedColor;
					break;
				case SelectionState.Disabled:
					tintColor = colors.disabledColor;
					break;
				default:
					tintColor = Color.black;
					break;
			}

			// For example, with IsButton and isOn both true and the state Normal, the tint becomes
			// highlightedColor instead of normalColor.
			if (selected || (IsButton && isOn))
				tintColor = colors.highlightedColor;

			StartColorTween(tintColor * colors.colorMultiplier, instant);
		}

		private void StartColorTween(Color targetColor, bool instant)
		{
			if (m_TargetGraphics == null || m_TargetGraphics.Length == 0)
				return;

			foreach (Graphic targetGraphic in m_TargetGraphics)
			{
				targetGraphic.CrossFadeColor(targetColor, instant ? 0 : colors.fadeDuration, ignoreTimeScale: true, useAlpha: true);
			}
		}

		public void Highlight()
		{
			if (!IsInteractable())
				return;

			selected = true;
			// Disabling the component stops it from receiving UI events while the highlight holds.
			// ClearHighlight enables it again.
			enabled = false;
			DoStateTransition(currentSelectionState, true);
		}

		public void ClearHighlight()
		{
			selected = false;
			enabled = true;
			DoStateTransition(currentSelectionState, true);
		}

		public void ValueChanged()
		{
			// A button-style toggle that is off is forced to Normal, which drops the highlighted
			// look. Otherwise the current state is reapplied.
			DoStateTransition(IsButton && !isOn ? SelectionState.Normal : currentSelectionState, true);
		}
	}
}
