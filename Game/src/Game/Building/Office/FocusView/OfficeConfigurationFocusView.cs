/*
 * The focus view for configuring any office. It adds the configuration panel at the office's board
 * position, adds a node point sprite for the office, and keeps the camera where it is.
 */
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Placeables;
using UnityEngine;

namespace Game.Building.Office.FocusView
{
    public abstract class OfficeConfigurationFocusView<TOffice> : FocusView<TOffice> where TOffice : Office
    {
        protected abstract OfficeConfigurationPlaceable CreateConfigurationPlaceable();

        /// <summary>
        /// No zoom and empty bounds mean the camera does not move when the view opens.
        /// </summary>
        public override bool ZoomToPlaceables => false;
        public override Bounds CameraBoundingBox => new();

        private OfficeConfigurationPlaceable OfficeConfigurationPlaceable { get; set; }

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            OfficeConfigurationPlaceable = CreateConfigurationPlaceable();
            // The board object must be a MonoBehaviour, which OfficePlaceable.Interlink sets.
            // Otherwise the cast throws.
            placeableGroup.Add(OfficeConfigurationPlaceable, ((MonoBehaviour)Model.BoardObject).transform.position);
            placeableGroup.Add(new NodePointSpritePlaceable(Model));
        }

        public override BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
