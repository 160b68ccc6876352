/*
 * Displays a contract timeline placeable by passing it to the base TimelineView, then adjusting
 * zoom scaling and hiding the shunting-commands queue spacer.
 */
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;

namespace Game.Hud.Schedule
{
    public class ContractTimelineView : TimelineView
    {
        private ContractTimelinePlaceable contractTimelinePlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws for any other placeable type, so only ContractTimelinePlaceable
            // instances may be passed here.
            contractTimelinePlaceable = (ContractTimelinePlaceable)placeable;
            ShowTimeline(contractTimelinePlaceable);
            CheckScaleWithZoom();
            shuntingCommandsQueueSpacer.SetActiveWithCheck(false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CheckScaleWithZoom();
        }

        private void CheckScaleWithZoom()
        {
            // GetComponentsInParent returns this object's component first and then its ancestors';
            // when ScaleWithZoom components are nested, the nearest one is switched to take its
            // zoom from its parent.
            ScaleWithZoom[] controllers = GetComponentsInParent<ScaleWithZoom>();
            if (controllers.Length <= 1)
            {
                return;
            }

            controllers[0].ControlZoomByParent();
        }
    }
}
