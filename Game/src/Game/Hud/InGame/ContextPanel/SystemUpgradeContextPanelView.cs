using System.Collections.Generic;
using System.Linq;
using Game.Hud.Elements;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Hud.InGame.ContextPanel
{
    /// <summary>
    /// Shows the selected system upgrade: icon, title, long description and whether it is
    /// installed, available or locked, and its additional content (a tutorial button, a video)
    /// made from the element prefabs, with the tutorial's description where it has a tutorial.
    /// </summary>
    public class SystemUpgradeContextPanelView : ContextPanelView
    {
        [SerializeField] private TextMeshProUGUI icon;
        [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private TextMeshProUGUI description;
        [SerializeField] private TextMeshProUGUI tutorialDescription;
        [SerializeField] private GameObject installedStatus;
        [SerializeField] private GameObject availableStatus;
        [SerializeField] private GameObject lockedStatus;
        [SerializeField] private Transform additionalContent;
        [SerializeField] private List<AbstractElement> elementPrefabs;

        private PlayTutorialButton tutorialButton;

        public SystemUpgradeContextPanelModel SystemUpgradeContextPanelModel => Model as SystemUpgradeContextPanelModel;

        public override void Init(ContextPanelModel model)
        {
            base.Init(model);
            var researchItem = SystemUpgradeContextPanelModel.ResearchItem;
            icon.text = researchItem.IconCode;
            title.text = researchItem.Title;
            description.text = researchItem.DescriptionLong;
            UpdateResearchStatus();

            // The previous upgrade's elements go; each of this one's is made from the prefab of the
            // element class named before the comma and set up with the arguments after it.
            foreach (AbstractElement element in additionalContent.GetComponentsInChildren<AbstractElement>())
            {
                element.Clear();
                Destroy(element.gameObject);
            }
            tutorialButton = null;
            foreach (string[] content in (researchItem.AdditionalContent ?? new string[0]).Select(c => c.Split(',')))
            {
                AbstractElement element = Instantiate(elementPrefabs.First(e => e.GetType().Name == content[0]), additionalContent);
                element.InitElement(content.Skip(1).ToArray());
                tutorialButton = element as PlayTutorialButton ?? tutorialButton;
            }
            tutorialDescription.text = researchItem.TutorialDescription;
            tutorialDescription.gameObject.SetActive(tutorialButton != null);
        }

        /// <summary>
        /// The upgrades menu's PlayUpgradeTutorial action presses the shown upgrade's tutorial
        /// button, if it has one.
        /// </summary>
        public void PlayUpgradeTutorialPerformed(InputAction.CallbackContext context)
        {
            tutorialButton?.OnButtonClick();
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
