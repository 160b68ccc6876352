/*
 * Expandable enter-panel section inside an overview row. SetItem binds the train to the panel,
 * collapses the section and refreshes it at once. Each frame Update shows the toggle only for a
 * train that is not on the board and has a next station visit, and shows HidesByUnlocking in its
 * place otherwise. Toggle switches between Expand and Collapse, which the expanded flag tracks.
 */
using UnityEngine;

namespace Game.Hud.Detail.Overview
{
    public class TrainOverviewEnterGroup : MonoBehaviour
    {
        public TrainEnterPanel TrainEnterPanel;
        public GameObject HidesByExpanding;
        public GameObject ShowingToggle;
        public GameObject HidesByUnlocking;
        public Train.Train Train;

        private bool expanded;

        private void Update()
        {
            // Does nothing until SetItem has bound a train.
            if (Train == null)
                return;
            
            var nextStationVisit = Train.NextStationVisit();
            var showingToggle = !Train.OnBoard && nextStationVisit != null;
            ShowingToggle.SetActiveWithCheck(showingToggle);
            HidesByUnlocking.SetActiveWithCheck(!showingToggle);
        }
        public void Toggle()
        {
            if (expanded)
            {
                Collapse();
            }
            else
            {
                Expand();
            }
        }

        private void Expand()
        {
            TrainEnterPanel.gameObject.SetActive(true);
            HidesByExpanding.SetActive(false);
            expanded = true;
        }

        public void Collapse()
        {
            TrainEnterPanel.gameObject.SetActive(false);
            HidesByExpanding.gameObject.SetActive(true);
            expanded = false;
        }

        public void SetItem(Train.Train item)
        {
            TrainEnterPanel.SetItem(item);
            Train = item;
            // Collapsing on rebind keeps a reused row from showing the previous train's expanded
            // panel.
            Collapse();
            Update();
        }
    }
}
