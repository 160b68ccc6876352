/*
 * Shows a station-visit marker as a coloured circle with an ordinal label, driven by the
 * StationVisitIndicatorPlaceable handed to SetPlaceable. SetPlaceable must run before Refresh,
 * Update or the PlatformText setter, because all of them read the cached placeable. Each frame the
 * view moves to the placeable's placing position and picks up platform text changes, reporting
 * them back to the placeable.
 */
using DG.Tweening;
using Game;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Placeables.Items
{
    public class StationVisitIndicatorView : BoardPlaceable
    {
        [SerializeField] private Image circleBorder;
        [SerializeField] private Image circleBackground;
        [SerializeField] private TextMeshProUGUI circleText;

        private System.TimeSpan? displayedArrivalTime;
        private System.TimeSpan? displayedDepartureTime;

        private string platformText;
        public string PlatformText
        {
            get => platformText;
            set
            {
                platformText = value;
                // Tweens toward the placeable's current position over 0.3 seconds; SetLink ties
                // the tween to this GameObject's lifetime.
                transform.DOMove(stationVisitIndicatorPlaceable.CurrentPosition, 0.3f).SetLink(gameObject).Play();
            }
        }

        private void Awake()
        {
        }

        private StationVisitIndicatorPlaceable stationVisitIndicatorPlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            // A hard cast, so a placeable of any other type throws here.
            stationVisitIndicatorPlaceable = (StationVisitIndicatorPlaceable)placeable;
            circleText.text = stationVisitIndicatorPlaceable.Ordinal;
            circleBackground.color = stationVisitIndicatorPlaceable.StationSignColor;
            // Scales every colour channel, alpha included, by 1.2; a channel of 0.5 becomes 0.6.
            circleBorder.color = stationVisitIndicatorPlaceable.StationSignColor * 1.2f;
            circleText.color = stationVisitIndicatorPlaceable.StationTextColor;
            PlatformText = stationVisitIndicatorPlaceable.PlatformText;
        }

        public override void Refresh()
        {
            base.Refresh();
            // A highlighted indicator gets a red border; otherwise the border goes back to the
            // brightened sign colour used in SetPlaceable.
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
            // On a mismatch, the setter adopts the new text and starts the move tween, and only
            // then is the placeable told the platform changed.
            if (PlatformText != stationVisitIndicatorPlaceable.PlatformText)
            {
                PlatformText = stationVisitIndicatorPlaceable.PlatformText;
                stationVisitIndicatorPlaceable.PlatformChanged();
            }
        }
    }
}
