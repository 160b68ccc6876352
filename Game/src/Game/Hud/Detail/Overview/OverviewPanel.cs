/*
 * Keeps the overview's sort setting in sortToggleOn, separate from the toggle widget. OnEnable
 * pushes that value into the toggle. UpdateSettings copies the toggle back and passes the
 * effective value to the train list. SavedOverviewPanel copies the field out for saving and
 * restores it through InitSettingsState.
 */
using System;
using Game.Controller;
using UnityEngine.UI;

namespace Game.Hud.Detail.Overview
{
    public class OverviewPanel : AbstractUiView
    {
        private bool sortToggleOn = true;
        public Toggle SortToggle;
        public OverviewTrainList OverviewTrainList;
        private bool inInit;

        public void OnEnable()
        {
            SortToggle.gameObject.SetActive(true);
            InitSettingsState();
        }

        private void InitSettingsState()
        {
            // Setting Toggle.isOn raises its change event; while inInit is set, UpdateSettings
            // keeps sortToggleOn instead of overwriting it.
            inInit = true;
            SortToggle.isOn = sortToggleOn;
            inInit = false;
        }

        private void OnDisable()
        {
        }

        public void UpdateSettings()
        {
            if (!inInit)
                sortToggleOn = SortToggle.isOn;
            // Sorting applies only while the toggle's own GameObject is active and the stored
            // setting is on.
            OverviewTrainList.SortEnabled = SortToggle.gameObject.activeSelf && sortToggleOn;
        }

        [Serializable]
        public class SavedOverviewPanel
        {
            private readonly bool sortToggleOn;

            private SavedOverviewPanel() { }

            public SavedOverviewPanel(OverviewPanel overviewPanel)
            {
                sortToggleOn = overviewPanel.sortToggleOn;
            }

            public void Load(OverviewPanel overviewPanel)
            {
                // A null panel is ignored, so loading does nothing when no panel exists.
                if (overviewPanel == null) return;

                overviewPanel.sortToggleOn = sortToggleOn;
                overviewPanel.InitSettingsState();
            }
        }
    }
}
