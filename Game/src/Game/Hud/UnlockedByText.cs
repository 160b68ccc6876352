/*
 * Fills a label with the localized name of the research that unlocks something. It can add an
 * optional localized prefix, and it does this each time the object is enabled.
 */
using Game.Context;
using TMPro;
using Utils;
using UnityEngine;

namespace Game.Hud {
    public class UnlockedByText : MonoBehaviour {
        [SerializeField, Tooltip("Assign in inspector to prevent GetComponent call")] 
        private TextMeshProUGUI text;
        public CachedLocalizedString UnlockedBy;
        public CachedLocalizedString Prefix;
        public ResearchController.Research Research;
        private ResearchController.ResearchItem researchItem;

        void OnEnable() {
            // Skips while game controllers are not set up yet, leaving the text unchanged.
            if(Ctx.Deps.GameControllers == null) {
                return;
            }

            if (text == null) {
                text = GetComponent<TextMeshProUGUI>();
            }

            // Looked up once and cached for later enables.
            if (researchItem == null) {
                researchItem = Ctx.Deps.ResearchController.GetResearchItem(Research);
            }

            if (Prefix != null) {
                // The prefix is resolved first, then the research title is passed as the argument
                // of UnlockedBy, giving "prefix: unlocked-by text".
                Prefix.FillLocalizedString(pref => {
                    UnlockedBy.FillLocalizedStringOnce(s => {
                        text.text = $"{pref}: {s}";
                    }, researchItem.Title);
                });
            } else {
                UnlockedBy.FillLocalizedStringOnce(s => {
                    text.text = $"{s}";
                }, researchItem.Title);
            }


        }
    }
}
