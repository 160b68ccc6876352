/*
 * Draws a round visit indicator for a station-visit placeable, coloured from the station's sign
 * and text colours. Each frame, Update compares the shown platform text with the placeable's. On a
 * change it stores the new text, starts a move toward the placeable's current position and calls
 * PlatformChanged, then sets the transform to the placing position. Refresh turns the border UI
 * red while the placeable is highlighted.
 */
using DG.Tweening;
using Game.Context;
using Game.Placeables;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class WaypointVisitIndicatorView : BoardPlaceable
    {
        [SerializeField]
        private Image circleBorder;

        [SerializeField]
        private Image circleBackground;

        [SerializeField]
        private TextMeshProUGUI circleText;

        private StationVisitIndicatorPlaceable stationVisitIndicatorPlaceable;

        private string platformText;

        public string PlatformText
        {
            get => platformText;
            set
            {
                platformText = value;
                // Every assignment starts a 0.3 second move to CurrentPosition. SetLink ties the
                // tween to this GameObject so it is killed when the object is destroyed.
                transform.DOMove(stationVisitIndicatorPlaceable.CurrentPosition, 0.3f)
                    .SetLink(gameObject)
                    .Play();
            }
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            stationVisitIndicatorPlaceable = (StationVisitIndicatorPlaceable) placeable;
            circleBackground.color = stationVisitIndicatorPlaceable.StationSignColor;
            // The border uses the sign colour scaled by 1.2, a brighter shade; Refresh restores
            // this same value once highlighting ends.
            circleBorder.color = stationVisitIndicatorPlaceable.StationSignColor * 1.2f;
            circleText.color = stationVisitIndicatorPlaceable.StationTextColor;
            PlatformText = stationVisitIndicatorPlaceable.PlatformText;
        }

        public override void Refresh()
        {
            base.Refresh();
            if (stationVisitIndicatorPlaceable.Highlight)
            {
                circleBorder.color = Ctx.Deps.Colors.UiRed;
            }
            else
            {
                circleBorder.color = stationVisitIndicatorPlaceable.StationSignColor * 1.2f;
            }
        }

        private void Update()
        {
            UpdateTimes();
            transform.position = stationVisitIndicatorPlaceable.PlacingPosition;
        }

        private void UpdateTimes()
        {
            // Only a changed string triggers the move and PlatformChanged, so an unchanged
            // platform costs one comparison per frame.
            if (PlatformText != stationVisitIndicatorPlaceable.PlatformText)
            {
                PlatformText = stationVisitIndicatorPlaceable.PlatformText;
                stationVisitIndicatorPlaceable.PlatformChanged();
            }
        }
    }
}
