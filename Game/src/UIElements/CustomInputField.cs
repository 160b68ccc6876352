/*
 * Adds a clear button and a hover highlight to a TMP input field. The clear button shows only
 * while showClearButton is set, the field is editable and its text is not empty. It is
 * re-evaluated on every text change, edit start and edit end. OnSubmit and OnDeselect start and
 * stop editing from navigation, and while editing the highlight stays on after the pointer leaves.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements
{
    /// <summary>
    /// Wraps a TMP input field with a clear button and an edit state: entering edit selects the
    /// field, leaving it deselects it and shows the clear button again where allowed.
    /// </summary>
    public class CustomInputField : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private NormalButton clearButton;
        [SerializeField] private Image highlightImage;
        [SerializeField] private bool showClearButton = true;

        /// <summary>
        /// True from OnSubmit until the edit ends or the field is deselected; OnPointerExit reads
        /// it to keep the highlight.
        /// </summary>
        private bool editing;

        public TMP_InputField InputField => inputField;

        public bool ShowClearButton
        {
            get => showClearButton;
            set
            {
                showClearButton = value;
                UpdateClearButton();
            }
        }

        private void Awake()
        {
            if (inputField == null)
            {
                // Falls back to the first TMP_InputField found on this object or its children;
                // without one the clear button stays hidden.
                inputField = GetComponentInChildren<TMP_InputField>();
            }

            if (inputField != null)
            {
                inputField.onValueChanged.AddListener(_ => UpdateClearButton());
                // Ending the edit in the field clears editing through this listener.
                inputField.onEndEdit.AddListener(_ => InputFieldEditExited());
            }

            if (clearButton != null)
            {
                clearButton.OnClick.AddListener(Clear);
            }

            UpdateClearButton();
        }

        public void Clear()
        {
            if (inputField != null && !inputField.readOnly)
            {
                // Setting text raises onValueChanged, which hides the clear button now that the
                // text is empty.
                inputField.text = string.Empty;
            }
        }

        /// <summary>
        /// Starts editing: the field is activated so typed keys go to it.
        /// </summary>
        public void OnSubmit()
        {
            if (inputField == null || inputField.readOnly)
            {
                return;
            }

            editing = true;
            inputField.ActivateInputField();
            UpdateClearButton();
        }

        public void InputFieldEditExited()
        {
            editing = false;
            UpdateClearButton();
        }

        public void OnDeselect()
        {
            editing = false;
            if (inputField != null)
            {
                inputField.DeactivateInputField();
            }

            SetHighlighted(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetHighlighted(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!editing)
            {
                SetHighlighted(false);
            }
        }

        private void SetHighlighted(bool highlighted)
        {
            if (highlightImage != null)
            {
                highlightImage.gameObject.SetActive(highlighted);
            }
        }

        private void UpdateClearButton()
        {
            if (clearButton != null)
            {
                // For example, an editable field holding "abc" shows the button; once emptied or
                // made read-only, the button hides.
                clearButton.gameObject.SetActive(showClearButton && inputField != null && !inputField.readOnly &&
                                                 !string.IsNullOrEmpty(inputField.text));
            }
        }
    }
}
