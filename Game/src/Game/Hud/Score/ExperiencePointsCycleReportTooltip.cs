/*
 * Supplies a tooltip's content asynchronously: Awake registers Provide as the tooltip's content
 * creator, and Provide instantiates the experience cycle report prefab through Addressables on
 * first use, then reuses that instance. Each call sets the instance's research type to this
 * component's configured type before returning it, and in editor mode it returns null without
 * creating anything.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Game.Hud.Score {
    public class ExperiencePointsCycleReportTooltip : MonoBehaviour {
        [SerializeField]
        Tooltip contentTarget = null;

        [SerializeField]
        ResearchController.ResearchType shownResearchType;

        SystemUpgrades.ExperienceCycleReport instantiatedCycleReport = null;

        private void Awake() {
            contentTarget.AsyncContentProvider = new Tooltip.AsyncContentCreator(Provide);
        }

        async Task<GameObject> Provide() {
            if (Context.Ctx.Deps.CurrentMode == Context.GameMode.Editor) {
                return null;
            }

            if (instantiatedCycleReport == null) {
                var op = Addressables.InstantiateAsync("Assets/Prefabs/UI/New Blocks/System Upgrades/Experience Cycle Report.prefab");
                GameObject instantiatedObject = (GameObject)await op;

                instantiatedCycleReport = instantiatedObject.GetComponent<SystemUpgrades.ExperienceCycleReport>();
            }

            instantiatedCycleReport.ShownResearchType = shownResearchType;

            return instantiatedCycleReport.gameObject;
        }
    }
}
