/*
 * Board view of a timeline intermission. It writes the duration in whole-and-fractional minutes
 * through a localized string, and hands zoom scaling to a parent when it sits inside another
 * zoom-scaling object.
 */
using Game.Context;
using Game.Hud;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Placeables.Items {
    public class TimelineIntermissionView : BoardPlaceable {
        [SerializeField] private TMP_Text intermissionDuration;
        [SerializeField] private CachedLocalizedString lsMinutes;

        public override void SetPlaceable(IPlaceable placeable) {
            base.SetPlaceable(placeable);
            // The cast assumes the placeable is a TimelineIntermissionPlaceable. TotalMinutes is a
            // double, so 90 seconds is passed as 1.5.
            lsMinutes.FillLocalizedStringOnce(s => { intermissionDuration.text = s; },
                ((TimelineIntermissionPlaceable)placeable).Intermission.TotalMinutes);

            CheckScaleWithZoom();
        }

        private void OnEnable() {
            CheckScaleWithZoom();
        }

        private void CheckScaleWithZoom() {
            // GetComponentsInParent includes this object's own component first. Only when a second
            // ScaleWithZoom exists up the hierarchy is the nearest one switched to
            // ControlZoomByParent.
            ScaleWithZoom[] parents = GetComponentsInParent<ScaleWithZoom>();
            if (parents.Length <= 1) {
                return;
            }

            parents[0].ControlZoomByParent();
        }
    }
}
