/*
 * Button element configured from string arguments: a tutorial id, and an optional storage flag. It
 * shows finishedContent when the storage controller reports that tutorial finished. A click opens
 * a PlayTutorialModal for that storage and id.
 */
using Game.Context;
using Game.Hud.Modals;
using Game.Level;
using UnityEngine;
using Utils;

namespace Game.Hud.Elements {
    public class PlayTutorialButton : AbstractElement {
        private string tutorialId;
        private Storage storage;
        
        [SerializeField]
        private GameObject finishedContent;
        
        [SerializeField]
        private CachedLocalizedString lsPlayTutorialTitle;
        [SerializeField]
        private CachedLocalizedString lsPlayTutorialText;
        [SerializeField]
        private CachedLocalizedString lsYes;
        [SerializeField]
        private CachedLocalizedString lsNo;

        public override void InitElement(string[] arguments) {
            tutorialId = arguments[0];
            // Only a second argument of exactly "1" selects Main: ["intro","1"] gives Main, while
            // ["intro"] or ["intro","0"] gives Tutorial.
            storage = arguments.Length > 1 && arguments[1] == "1" ? Storage.Main : Storage.Tutorial;
            finishedContent.SetActive(Ctx.Deps.StorageController.IsFinished(tutorialId));
        }

        public void OnButtonClick() {
            // Show is skipped when CreateCustom returns null.
            ModalDialogUiController.CreateCustom<PlayTutorialModal>()?.Show(storage, tutorialId);
        }
    }
}
