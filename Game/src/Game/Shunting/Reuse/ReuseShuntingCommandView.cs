using System.Collections;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Shunting.Reuse
{
    /// <summary>
    /// View of the reuse command marker; on the configure action it shows, for a while, the hint on
    /// how to change the advance time.
    /// </summary>
    public class ReuseShuntingCommandView : BoardPlaceable
    {
        [SerializeField] private GameObject configureHint;
        [SerializeField] private float configureHintDuration = 3f;

        private Coroutine hideHint;

        public void ShowConfigureHint()
        {
            if (configureHint == null)
            {
                return;
            }

            configureHint.SetActive(true);
            // Showing again restarts the time the hint stays visible.
            if (hideHint != null)
            {
                StopCoroutine(hideHint);
            }

            hideHint = StartCoroutine(HideConfigureHint());
        }

        private IEnumerator HideConfigureHint()
        {
            yield return new WaitForSeconds(configureHintDuration);
            configureHint.SetActive(false);
            hideHint = null;
        }
    }
}
