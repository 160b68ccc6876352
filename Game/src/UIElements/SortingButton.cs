/*
 * A three-state sort header button that cycles through None, Ascending and Descending and fades
 * two icon texts to show the active direction. The state setter ignores repeated values and
 * otherwise rebuilds a short colour tween in SortingStateChanged. Awake resolves the colours from
 * the shared palette before the first tween and completes that tween at once. Only CycleSorting
 * raises OnClick; the direct setters change the state silently. Submit, cancel, select and
 * deselect are forwarded to the inner NormalButton and TextButton.
 */
using DG.Tweening;
using Game.Configuration;
using Game.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static UnityEngine.InputSystem.InputAction;

namespace UIElements
{
    [ExecuteInEditMode]
    public class SortingButton : AbstractUiView, INavigationItem
    {
        [Header("UI Elements")]
        [SerializeField] private TextMeshProUGUI sortAscendingIcon;
        [SerializeField] private TextMeshProUGUI sortDescendingIcon;
        [SerializeField] private NormalButton button;
        [SerializeField] private TextButton textButton;
        
        [Header("Configuration")]
        // fallback colors
        [SerializeField] protected ColorsProfile defaultColors;
        /// <summary>
        /// When false, Awake replaces the serialized colour with the palette colour, so the
        /// inspector value takes effect only while the override is on.
        /// </summary>
        [SerializeField] private bool overrideDefaultColor = false;
        [SerializeField] private bool overrideHighlightedColor = false;
        [SerializeField] private Color defaultColor;
        [SerializeField] private Color highlightedColor;
        private const float PressAnimationTime = 0.1f;

        [Header("Button state")]
        [SerializeField] private SortState sortingButtonState = SortState.None;
        public SortState SortingButtonState
        {
            set
            {
                // Assigning the current value returns here, so no tween restarts and the icons do
                // not flicker.
                if (value == sortingButtonState)
                {
                    return;
                }

                sortingButtonState = value;
                SortingStateChanged();
            }
            get => sortingButtonState;
        }
        public UnityEvent OnClick;
        
        private Sequence buttonAnimation;
        
        /// <summary>
        /// Because of ExecuteInEditMode, this also runs in the editor.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            if (!overrideDefaultColor)
            {
                defaultColor = Deps.Colors.ContentDisabledColor;
            }

            if (!overrideHighlightedColor)
            {
                highlightedColor = Deps.Colors.ContentHighlightColor;
            }

            // The colours must be resolved first, because the tween takes defaultColor and
            // highlightedColor when it is built.
            SortingStateChanged();
            // Completing the tween jumps the icons to their final colours, so the initial state
            // appears without the 0.1 s fade.
            buttonAnimation?.Complete();
        }

        private void SortingStateChanged()
        {
            // Manage current animations
            if (buttonAnimation != null)
            {
                // Complete(true) snaps the old tween to its end colours and runs its OnComplete,
                // which clears the field before the new sequence is assigned.
                buttonAnimation.Complete(true);
            }
            
            buttonAnimation = DOTween.Sequence();
            // Each direction highlights exactly one icon, and None greys both; for example,
            // Ascending highlights the ascending icon and greys the descending one.
            switch (SortingButtonState)
            {
                case SortState.None:
                    buttonAnimation.Join(sortAscendingIcon.DOColor(defaultColor, PressAnimationTime))
                        .Join(sortDescendingIcon.DOColor(defaultColor, PressAnimationTime));
                    break;
                case SortState.Ascending:
                    buttonAnimation.Join(sortAscendingIcon.DOColor(highlightedColor, PressAnimationTime))
                        .Join(sortDescendingIcon.DOColor(defaultColor, PressAnimationTime));
                    break;
                case SortState.Descending:
                    buttonAnimation.Join(sortAscendingIcon.DOColor(defaultColor, PressAnimationTime))
                        .Join(sortDescendingIcon.DOColor(highlightedColor, PressAnimationTime));
                    break;
            }

            // Clearing the reference on completion lets the next state change skip completing a
            // tween that has already finished.
            buttonAnimation.OnComplete(() =>
            {
                buttonAnimation = null;
            }).Play();
        }

        public void CycleSorting()
        {
            // Wraps from Descending back to None; an enum value outside these three throws
            // SwitchExpressionException.
            SortingButtonState = SortingButtonState switch
            {
                SortState.None => SortState.Ascending,
                SortState.Ascending => SortState.Descending,
                SortState.Descending => SortState.None
            };
            
            // Raised after the state is assigned, so listeners read the new direction.
            OnClick.Invoke();
        }

        public void Default()
        {
            // Raises no OnClick, so callers can set a state without triggering sorting listeners.
            SortingButtonState = SortState.None;
        }

        public void SortAscending()
        {
            SortingButtonState = SortState.Ascending;
        }

        public void SortDescending()
        {
            SortingButtonState = SortState.Descending;
        }

        public void OnSubmit(
            CallbackContext callbackContext)
        {
            // Forwards to both inner buttons, skipping null references, so either one or both can
            // be assigned.
            button?.OnSubmit(callbackContext);
            textButton?.OnSubmit(callbackContext);
            
            // After forwarding the submit, passes this object to the input controller.
            Deps.InputController.SetNavigationIfActive(gameObject);
        }

        public void OnCancel(
            CallbackContext callbackContext)
        {
            button?.OnCancel(callbackContext);
            textButton?.OnCancel(callbackContext);
        }

        public void OnSelect(
            BaseEventData eventData)
        {
            button?.OnSelect(eventData);
            textButton?.OnSelect(eventData);
        }

        public void OnDeselect(
            BaseEventData eventData)
        {
            button?.OnDeselect(eventData);
            textButton?.OnDeselect(eventData);
        }
    }
}
