/*
 * Displays a platform's priority number and plays a short scale punch whenever the shown value
 * changes; the up and down buttons call back into the ArrivalPlatformPriorityPlaceable.
 */
using DG.Tweening;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;

namespace Game.FocusViews.ArrivalSensor
{
    public class ArrivalPlatformPriorityView : BoardPlaceable
    {
        [SerializeField]
        private TextMeshProUGUI priority;

        private ArrivalPlatformPriorityPlaceable placeable;
        private string lastPriority;

        private Tweener punchScale;

        private void Awake()
        {
            // Built once and kept alive with SetAutoKill(false) so Refresh can Restart it; SetLink
            // ties its lifetime to this GameObject.
            punchScale = transform
                .DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.35f)
                .SetLink(gameObject)
                .SetAutoKill(false);
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            this.placeable = (ArrivalPlatformPriorityPlaceable)placeable;
            // Seeding the last value here means the first Refresh does not punch unless the
            // priority has already changed.
            lastPriority = this.placeable.Priority;
        }

        public override void Refresh()
        {
            // Hidden whenever ShowPriority is false, but the text still updates so it is current
            // when shown again.
            gameObject.SetActiveWithCheck(this.placeable.ShowPriority);
            var currentPriority = placeable.Priority;
            priority.text = currentPriority;

            if (lastPriority != currentPriority)
            {
                punchScale.Restart();
                lastPriority = currentPriority;
            }
        }

        public void PriorityDownClicked()
        {
            placeable.PriorityDown();
        }

        public void PriorityUpClicked()
        {
            placeable.PriorityUp();
        }
    }
}
