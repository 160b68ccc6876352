using TMPro;
using UnityEngine;

namespace Game.Hud.InGame.ContextPanel
{
    /// <summary>
    /// Shows the selected system upgrade: icon, title, long description and whether it is
    /// installed, available or locked.
    /// </summary>
    public class SystemUpgradeContextPanelView : ContextPanelView
    {
        [SerializeField] private TextMeshProUGUI icon;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private GameObject installedStatus;
        [SerializeField] private GameObject availableStatus;
        [SerializeField] private GameObject lockedStatus;

        public SystemUpgradeContextPanelModel SystemUpgradeContextPanelModel => Model as SystemUpgradeContextPanelModel;

        public override void Init(ContextPanelModel model)
        {
            base.Init(model);
            var researchItem = SystemUpgradeContextPanelModel.ResearchItem;
            icon.text = researchItem.IconCode;
            title.text = researchItem.Title;
            description.text = researchItem.DescriptionLong;
            UpdateResearchStatus();
        }

        public void UpdateResearchStatus()
        {
            var model = SystemUpgradeContextPanelModel;
            if (model == null)
            {
                return;
            }

            installedStatus.SetActive(model.Researched);
            availableStatus.SetActive(!model.Researched && model.Available);
            lockedStatus.SetActive(!model.Researched && !model.Available);
        }
    }
}
