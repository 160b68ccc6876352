using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace UIElements
{
    /// <summary>
    /// Toggle shown as a checkbox with an optional label; on is the pressed state of the toggle.
    /// </summary>
    [ExecuteInEditMode]
    public class CustomCheckbox : ToggleButton
    {
        [Header("Checkbox - UI Elements")]
        [SerializeField] private TextMeshProUGUI checkmark;

        /// <summary>
        /// Writes the label text directly; a localizer on the label would overwrite it, so it is
        /// turned off.
        /// </summary>
        public void SetManualLabelText(string text)
        {
            if (labelText == null)
            {
                return;
            }

            LocalizeStringEvent localize = labelText.GetComponent<LocalizeStringEvent>();
            if (localize != null)
            {
                localize.enabled = false;
            }

            labelText.text = text;
        }

        protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            if (checkmark != null)
            {
                checkmark.gameObject.SetActive(IsOn);
            }

            base.ButtonStateChanged(oldState, notify);
        }
    }
}
