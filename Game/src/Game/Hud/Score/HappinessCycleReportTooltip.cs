/*
 * Lazily provides the happiness cycle report as tooltip content: Awake registers Provide with the
 * tooltip, the first Provide call instantiates the prefab through Addressables, and later calls
 * return the same instance; in editor mode nothing is created and null is returned.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Game.Hud.Score {
    public class HappinessCycleReportTooltip : MonoBehaviour {
        [SerializeField]
        Tooltip contentTarget = null;

        private HappinessCycleReport instantiatedCycleReport = null;

        private void Awake() {
            contentTarget.AsyncContentProvider = new Tooltip.AsyncContentCreator(Provide);
        }

        async Task<GameObject> Provide() {
            if (Context.Ctx.Deps.CurrentMode == Context.GameMode.Editor) {
                return null;
            }

            if (instantiatedCycleReport == null) {
                var op = Addressables.InstantiateAsync("Assets/Prefabs/UI/New Blocks/System Upgrades/Happiness Cycle Report.prefab");
                GameObject instantiatedObject = (GameObject)await op;

                instantiatedCycleReport = instantiatedObject.GetComponent<HappinessCycleReport>();
            }

            return instantiatedCycleReport.gameObject;
        }
    }
}
