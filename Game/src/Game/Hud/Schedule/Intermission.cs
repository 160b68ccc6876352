/*
 * Displays the pause between two schedule entries as a widget that switches between a read-only
 * minutes label and a wider editable input. Setting Configurable resizes the widget and swaps the
 * visible content. SetIntermissionTime writes the same minute value to both the label and the
 * input field.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Schedule
{
    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor too, so the configurable layout is applied
    /// there as well.
    /// </summary>
    [ExecuteInEditMode]
    public class Intermission : MonoBehaviour
    {
        [SerializeField]
        private GameObject highlighter;

        [SerializeField]
        private LayoutElement layoutElement;

        [SerializeField]
        private RectTransform backgroundPanel;

        [Space]
        [SerializeField]
        private TextMeshProUGUI timeText;

        [SerializeField]
        private TMP_InputField timeInputField;

        [SerializeField]
        private GameObject timeContent;
        [SerializeField]
        private GameObject timeConfigurationContent;

        [Space]
        [SerializeField]
        private CachedLocalizedString lsMinutes;

        [SerializeField]
        private bool configurable;

        /// <summary>
        /// Reads activeInHierarchy, so this is false whenever a parent is inactive, even if the
        /// highlighter itself is active.
        /// </summary>
        public bool Highlighted => highlighter.activeInHierarchy;

        public bool Configurable
        {
            get => configurable;
            set
            {
                // Setting the same value returns early, so the layout is only recalculated when
                // the mode actually changes.
                if (Equals(configurable, value))
                {
                    return;
                }

                configurable = value;
                RefreshConfigurable();
            }
        }

        private RectTransform rectTransform => (RectTransform)transform;

        private void Awake()
        {
            RefreshConfigurable();
        }

        public void UpdateHighlighter(bool highlight)
        {
            highlighter.gameObject.SetActiveWithCheck(highlight);
        }

        private void RefreshConfigurable()
        {
            // Configurable widgets are 200 wide and 90 high, read-only ones 140 and 60.
            layoutElement.preferredWidth = Configurable ? 200 : 140;
            // When another component drives this RectTransform, its size is left alone, and so is
            // the background height.
            if (rectTransform.drivenByObject == null)
            {
                rectTransform.sizeDelta = new Vector2(layoutElement.preferredWidth, rectTransform.sizeDelta.y);
                
                backgroundPanel.sizeDelta = new Vector2(backgroundPanel.sizeDelta.x, Configurable ? 90  : 60);
            }
            timeContent.SetActiveWithCheck(!Configurable);
            timeConfigurationContent.SetActiveWithCheck(Configurable);
        }

        public void SetIntermissionTime(TimeSpan intermission)
        {
            // TotalMinutes is a double, so, for example, 90 seconds is shown and entered as 1.5.
            lsMinutes.FillLocalizedStringOnce(s => timeText.text = s, intermission.TotalMinutes);
            // SetTextWithoutNotify fills the input without raising its change events, so loading a
            // value does not count as a user edit.
            timeInputField.SetTextWithoutNotify(intermission.TotalMinutes.ToString());
        }
    }
}
