/*
 * Draws a board marker for a track platform that shows its station number and, while hovered, a
 * dotted connector to its station. Pointer enter and exit flip a hover flag, and each UI update
 * reads it through ConnectorTo to set or clear the connector's points. Demolition, context
 * actions, click effects and configuration are limited to editor mode. Refresh colours the number
 * and background from the visual state and the platform's Active flag.
 */
using System;
using Game.Building.Platform;
using Game.Context;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Utils;

namespace Game.Board
{
    /// <summary>
    /// Platform marker showing the station number, with a dotted line to the station while hovered.
    /// </summary>
    public class BoardPlatform : BoardTrackAccessory
    {
        [SerializeField]
        private TextMeshPro platformNumber;

        [SerializeField]
        private SpriteRenderer background;

        [SerializeField]
        DottedLineRenderer connector;


        /// <summary>
        /// Set by pointer enter and exit, and read only through ConnectorTo.
        /// </summary>
        bool isHovered;
        
        public Railroad.Platform Platform => (Railroad.Platform) TrackAccessory;

        Vector3? ConnectorTo
        {
            get {
                // Yields null when not hovered or when the platform, station or its grid point is
                // missing, and null clears the connector.
                if (isHovered && Platform?.Station?.GridPoint != null)
                {
                    return GameBoard.ScalePoint(Platform.Station.GridPoint.Value, 0.5f);
                }

                return null;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Color times a float scales all four channels, alpha included, so an opaque colour
            // ends with alpha 0.7.
            connector.SetColor(connector.GetColor() * 0.7f);
        }

        /// <summary>
        /// Outside the editor the bulldozer component is removed, so platforms cannot be demolished
        /// during play.
        /// </summary>
        private void Start()
        {
            if (Ctx.Deps.CurrentMode != GameMode.Editor)
            {
                Destroy(GetComponent<PlatformBulldozer>());
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            isHovered = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            isHovered = false;
        }

        /// <summary>
        /// Context actions are registered only in the editor.
        /// </summary>
        protected override void RegisterContextActions(PointerEventData eventData)
        {
            if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                base.RegisterContextActions(eventData);
            }
        }

        public override void PossibleToBuy()
        {
            State = VisualState.PossibleToBuy;
            base.PossibleToBuy();
        }

        /// <summary>
        /// Runs every UI update, so the connector follows hover changes without a Refresh.
        /// </summary>
        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // A ghost skips the update, so its connector keeps whatever points it last had.
            if (State == VisualState.Ghost)
            {
                return;
            }

            UpdateConnector(transform.position, ConnectorTo);
        }

        public override bool OnConfigureAction()
        {
            if (!InEditor)
            {
                // Returning false outside the editor leaves the action unhandled.
                return false;
            }

            Ctx.Deps.FocusViewController.ShowView(new FocusViews.PlatformsConfigurationFocusView(), Platform);
            return true;
        }

        public void UpdateConnector(Vector3 from, Vector3? to)
        {
            // Two points draw one segment from the marker to the station, and an empty array
            // removes the line.
            connector.UpdatePositions(to.HasValue ? new[] { from, to.Value } : Array.Empty<Vector3>());
        }

        protected override void PlayClickJuice()
        {
            if (Ctx.Deps.CurrentMode != GameMode.Editor)
            {
                return;
            }

            base.PlayClickJuice();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (Platform == null)
            {
                return;
            }

            platformNumber.text = $"{Platform.StationNumber}";
            Color numberColor;
            Color backgroundColor;

            switch (State)
            {
                case VisualState.PossibleToBuy:
                    numberColor = Colors.PossibleBuildColor;
                    backgroundColor = Colors.TableItemOddColor;
                    break;
                // The when clause applies this case only in the editor, so in play
                // HighlightedForSelection falls through to the default colours.
                case VisualState.HighlightedForSelection when Ctx.Deps.CurrentMode == GameMode.Editor:
                    numberColor = Colors.PossibleBuildColor;
                    backgroundColor = Colors.HighlightedColor;
                    break;
                default:
                    // Hidden or inactive platforms show the non-active number colour.
                    numberColor = Platform.Active && State != VisualState.Hidden ? Colors.DefaultColor : Colors.NonActiveColor;
                    backgroundColor = Colors.TableItemOddColor;
                    break;
            }

            platformNumber.color = numberColor;
            background.color = backgroundColor;
        }
    }
}
