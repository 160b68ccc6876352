// Stand-in for TextMeshPro (TMPro): TMP_InputField keeps its text, focus and settings and raises its events; no keyboard reaches it; see README.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [System.Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [System.Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool m_HasFocus;

        public OnValidateInput onValidateInput { get; set; }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public bool readOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public bool isFocused
        {
            get { return m_HasFocus; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        protected virtual void SetText(string value, bool sendCallback = true)
        {
            value = value ?? string.Empty;
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (m_TextComponent != null)
            {
                m_TextComponent.text = value;
            }
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>
        /// Focus is set at once here, whereas TMP_InputField only activates on its next LateUpdate.
        /// </summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled || !IsInteractable())
            {
                return;
            }
            m_HasFocus = true;
        }

        public void DeactivateInputField()
        {
            if (!m_HasFocus)
            {
                return;
            }
            m_HasFocus = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            m_OnDeselect.Invoke(m_Text);
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            m_HasFocus = false;
            base.OnDisable();
        }
    }
}
