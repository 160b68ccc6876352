/*
 * Shows a non-negative integer as three digit text fields with decrease and increase buttons.
 * Button clicks and SetAmount all go through the CurrentValue setter, which stores the value,
 * redraws and then raises OnChange. Awake first resolves the digit colours from the shared colour
 * profile and then draws once. Each redraw sets the decrease button's state from whether the value
 * is zero, zero-pads the value to three characters, dims the leading zeros and plays a short
 * punch-scale animation on the digits container.
 */
using DG.Tweening;
using Game.Configuration;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace UIElements
{
    [ExecuteInEditMode]
    public class AmountEditor : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private NormalButton decreaseAmountButton;
        [SerializeField] private NormalButton increaseAmountButton;

        [SerializeField, Space] private TextMeshProUGUI digit1;
        [SerializeField] private TextMeshProUGUI digit2;
        [SerializeField] private TextMeshProUGUI digit3;
        
        [SerializeField] private RectTransform digits;

        [Header("Configuration")]
        [SerializeField] private ColorsProfile defaultColors;
        [SerializeField] private bool overrideInactiveDigitColor;
        [SerializeField] private bool overrideActiveDigitColor;
        
        [SerializeField] private Color inactiveDigitColor;
        [SerializeField] private Color activeDigitColor;

        [Header("State")]
        public UnityEvent OnChange;
        [SerializeField] private int currentValue;

        public int CurrentValue
        {
            get => currentValue;
            set
            {
                // An assignment equal to the stored value returns here, so it neither redraws,
                // animates nor raises OnChange.
                if (value == currentValue)
                    return;

                // Out-of-range values are only logged and are still stored; the display clamps
                // them to 0–999 below.
                if (value >= 1000)
                    Debug.LogError($"Value {value} too high for display");
                else if (value < 0)
                    Debug.LogError($"Value {value} too low for display");

                currentValue = value;
                UpdateVisuals();
                
                // Raised after the redraw, so listeners already see the new digits on screen.
                OnChange.Invoke();
            }
        }
        
        private void Awake()
        {
            // Colours are resolved before the first draw so that the initial digits use the
            // profile colours.
            UpdateColorProfile();
            UpdateVisuals();
        }

        private void UpdateColorProfile()
        {
            // The override flags keep the colours set in the inspector; otherwise the shared
            // profile replaces them on every Awake.
            if (!overrideInactiveDigitColor)
                inactiveDigitColor = Ctx.Deps.Colors.ContentDisabledColor;
                
            if (!overrideActiveDigitColor)
                activeDigitColor = Ctx.Deps.Colors.ContentDefaultColor;
        }

        public void IncreaseClicked() => CurrentValue++;
        
        /// <summary>
        /// Goes through the setter, so a decrement from 0 stores -1 and logs an error.
        /// </summary>
        public void DecreaseClicked() => CurrentValue--;

        public void SetAmount(int amount) => CurrentValue = amount;

        public void SetEditButtonsVisibility(bool shown)
        {
            decreaseAmountButton.gameObject.SetActiveWithCheck(shown);
            increaseAmountButton.gameObject.SetActiveWithCheck(shown);
        }

        private void UpdateVisuals()
        {
            // Brings the decrease button in line with the value: it is disabled when the value is
            // exactly 0 and set back to Default otherwise, and it is only touched when its state
            // disagrees.
            if (decreaseAmountButton.ButtonState == CustomButtonState.Disabled && CurrentValue != 0)
                decreaseAmountButton.ButtonState = CustomButtonState.Default;
            else if (decreaseAmountButton.ButtonState != CustomButtonState.Disabled && CurrentValue == 0)
                decreaseAmountButton.ButtonState = CustomButtonState.Disabled;

            if (decreaseAmountButton.ButtonState == CustomButtonState.Disabled && CurrentValue != 0)
                decreaseAmountButton.ButtonState = CustomButtonState.Default;
            else if (decreaseAmountButton.ButtonState != CustomButtonState.Disabled && CurrentValue == 0)
                decreaseAmountButton.ButtonState = CustomButtonState.Disabled;
            
            // For example, 7 gives "007" and 1234 gives "999". A value of -5 gives "000" and also
            // takes the under-10 branch below.
            var paddedValue = Mathf.Clamp(CurrentValue, 0, 999).ToString("D3");

            // Leading zeros use the inactive colour. For 42, digit1 shows an inactive "0" and
            // digits 2 and 3 show an active "4" and "2".
            if (CurrentValue < 10)
            {
                digit1.color = digit2.color = inactiveDigitColor;
                digit3.color = activeDigitColor;

                digit1.text = digit2.text = "0";
                digit3.text = paddedValue[2].ToString();
            }
            else if (CurrentValue < 100)
            {
                digit1.color = inactiveDigitColor;
                digit2.color = digit3.color = activeDigitColor;
                
                digit1.text = "0";
                digit2.text = paddedValue[1].ToString();
                digit3.text = paddedValue[2].ToString();
            }
            else
            {
                digit1.color = digit2.color = digit3.color = activeDigitColor;
                
                digit1.text = paddedValue[0].ToString();
                digit2.text = paddedValue[1].ToString();
                digit3.text = paddedValue[2].ToString();
            }
            
            // Finishes any running punch first, so quick repeated changes restart from normal
            // scale instead of stacking scale offsets.
            digits.DOComplete();
            digits.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f, 2, 0.1f).Play();
        }
    }
}
