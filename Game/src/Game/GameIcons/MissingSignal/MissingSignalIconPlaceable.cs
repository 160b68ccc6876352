/*
 * Models a missing-signal indicator for the conductor: an error-bordered icon six units above a
 * board point, with a localized tooltip.
 */
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.GameIcons.MissingSignal
{
    /// <summary>
    /// Shows as an indicator of missing signal by the conductor
    /// </summary>
    public class MissingSignalIconPlaceable : GameIconPlaceable
    {
        /// <summary>
        /// Null until the localization callback assigns it, so Tooltip can be null early on.
        /// </summary>
        private string tooltip;
        private readonly Point point;

        public override string Tooltip => tooltip;
        public override Color Background => Ctx.Deps.Colors.ContentPanelShadow;
        public override string BackgroundIcon => "\ue04f";
        public override Color BorderColor => Ctx.Deps.Colors.ContentErrorColor;
        /// <summary>
        /// The point is converted to board space with ScalePoint2D, then lifted 6 units up.
        /// </summary>
        public override Vector3 PlacingPosition => GameBoard.ScalePoint2D(point.GridPoint) + Vector2.up * 6;

        public MissingSignalIconPlaceable(string uuid, Point point)
            : base(uuid, "Placeables/Game Icons/Missing Signal Icon.prefab")
        {
            this.point = point;
            // The callback fills the tooltip once. Until it runs, Tooltip returns null.
            new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                "shunting_sensor_missing_signal").FillLocalizedStringOnce(
                s =>
                {
                    tooltip = s;
                });
        }
    }
}
