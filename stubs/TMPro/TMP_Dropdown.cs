// Stand-in for TextMeshPro (TMPro): TMP_Dropdown keeps its options and value, raises onValueChanged, and builds/destroys its list from the template through the overridable methods; nothing is drawn; see README.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        protected internal class DropdownItem : MonoBehaviour
        {
            [SerializeField] private TMP_Text m_Text;
            [SerializeField] private RectTransform m_RectTransform;
            [SerializeField] private Toggle m_Toggle;

            public TMP_Text text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public RectTransform rectTransform
            {
                get { return m_RectTransform != null ? m_RectTransform : transform as RectTransform; }
                set { m_RectTransform = value; }
            }

            public Toggle toggle
            {
                get { return m_Toggle; }
                set { m_Toggle = value; }
            }
        }

        [System.Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private GameObject m_Dropdown;
        private readonly List<DropdownItem> m_Items = new List<DropdownItem>();

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public bool IsExpanded
        {
            get { return m_Dropdown != null && m_Dropdown.activeSelf; }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void RefreshShownValue()
        {
            OptionData data = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        protected override void OnDisable()
        {
            ImmediateDestroyDropdownList();
            base.OnDisable();
        }

        // Builds the list from the template: one item per option, cloned from the template's item.
        public void Show()
        {
            // Unlike TMP_Dropdown, no blocker, fade or scroll position is set up. So a click
            // outside does not close the list; only choosing an item, Hide or disabling the
            // component does.
            if (!IsActive() || !IsInteractable() || m_Dropdown != null || m_Template == null)
            {
                return;
            }
            m_Template.gameObject.SetActive(true);
            m_Dropdown = CreateDropdownList(m_Template.gameObject);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            m_Template.gameObject.SetActive(false);

            DropdownItem itemTemplate = m_Dropdown.GetComponentInChildren<DropdownItem>();
            if (itemTemplate == null)
            {
                return;
            }
            itemTemplate.gameObject.SetActive(true);
            Transform itemParent = itemTemplate.rectTransform.parent;
            m_Items.Clear();
            for (int i = 0; i < m_Options.Count; i++)
            {
                DropdownItem item = CreateItem(itemTemplate);
                item.gameObject.SetActive(true);
                item.rectTransform.SetParent(itemParent, false);
                item.gameObject.name = "Item " + i + (m_Options[i].text != null ? ": " + m_Options[i].text : string.Empty);
                if (item.text != null)
                {
                    item.text.text = m_Options[i].text;
                }
                if (item.toggle != null)
                {
                    item.toggle.isOn = i == m_Value;
                    int index = i;
                    item.toggle.onValueChanged.AddListener(x => OnSelectItem(index));
                }
                m_Items.Add(item);
            }
            itemTemplate.gameObject.SetActive(false);
        }

        public void Hide()
        {
            // The list is destroyed at once, whereas TMP_Dropdown fades it out and destroys it
            // after a short delay.
            ImmediateDestroyDropdownList();
            if (IsActive())
            {
                Select();
            }
        }

        private void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        private void ImmediateDestroyDropdownList()
        {
            if (m_Dropdown == null)
            {
                return;
            }
            foreach (DropdownItem item in m_Items)
            {
                if (item != null)
                {
                    DestroyItem(item);
                }
            }
            m_Items.Clear();
            GameObject list = m_Dropdown;
            m_Dropdown = null;
            DestroyDropdownList(list);
        }

        protected virtual GameObject CreateDropdownList(GameObject template)
        {
            return Instantiate(template);
        }

        protected virtual void DestroyDropdownList(GameObject dropdownList)
        {
            Destroy(dropdownList);
        }

        protected virtual DropdownItem CreateItem(DropdownItem itemTemplate)
        {
            return Instantiate(itemTemplate);
        }

        protected virtual void DestroyItem(DropdownItem item)
        {
        }
    }
}
