/*
 * Lays out the in-game bottom bars and slides a row of buttons above the bar to a horizontal spot
 * that depends on the current game state. SetPlaceable stores the model, sizes the bar and its
 * side and center sections from the serialized widths and the placeable's height, then positions
 * the buttons. The same positioning runs again whenever the interface configuration or the editor
 * timetable panel size changes. Awake subscribes to those two events and OnDestroy removes them,
 * so subclasses that override either must call the base version.
 */
using DG.Tweening;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.InGame.BottomBar
{
    public abstract class BottomBarView : BoardPlaceable
    {
        [Space]
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private RectTransform leftButtonSection;
        /// <summary>
        /// Width given to the left section in SetLayout; -1 leaves that section's current width as
        /// it is.
        /// </summary>
        [SerializeField]
        [Space]
        private float leftSideButtonSectionWidth = 160f;

        [SerializeField] private RectTransform rightButtonSection;
        /// <summary>
        /// Follows the same -1 rule as the left width, and both widths also decide how far the
        /// center section is inset.
        /// </summary>
        [SerializeField] 
        private float rightSideButtonSectionWidth = 160f;

        [SerializeField] private RectTransform centerSection;

        [SerializeField] private RectTransform aboveBarButtonsSection;

        /// <summary>
        /// Assigned by SetPlaceable; SetLayout reads its height, so layout must not run before a
        /// placeable is set.
        /// </summary>
        protected BottomBarPlaceable Placeable;

        protected virtual void Awake()
        {
            Ctx.Deps.EventManager.InterfaceConfigurationChanged += UpdateAboveBarButtonsPosition;

            Ctx.Deps.EventManager.EditorTimetablePanelSizeChanged += UpdateAboveBarButtonsPosition;
        }

        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            // Throws if the model is not a BottomBarPlaceable; it is assigned before SetLayout
            // because SetLayout reads BottomBarHeight.
            Placeable = (BottomBarPlaceable)model;
            SetLayout();
            UpdateAboveBarButtonsPosition();
        }

        protected void SetLayout()
        {
            layoutElement.preferredHeight = Placeable.BottomBarHeight;

            if (leftSideButtonSectionWidth != -1f && leftButtonSection != null)
            {
                leftButtonSection.sizeDelta = new Vector2(leftSideButtonSectionWidth, leftButtonSection.sizeDelta.y);
            }

            if (rightSideButtonSectionWidth != -1f && rightButtonSection != null)
            {
                rightButtonSection.sizeDelta = new Vector2(rightSideButtonSectionWidth, rightButtonSection.sizeDelta.y);
            }

            // The center shrinks by the sum of both widths and shifts by half their difference,
            // e.g. left 200 and right 100 give a sizeDelta x of -300 and an x offset of 50; with
            // anchors stretched across the bar, a negative sizeDelta insets the rect by that
            // amount.
            if (centerSection != null)
            {
                centerSection.sizeDelta = new Vector2(-(leftSideButtonSectionWidth + rightSideButtonSectionWidth), centerSection.sizeDelta.y);
                centerSection.anchoredPosition = new Vector2((leftSideButtonSectionWidth - rightSideButtonSectionWidth) / 2f, 0f);
            }
        }

        /// <summary>
        /// Places the center section for each mix of visible side sections, then shows or hides the
        /// sections; unlike SetLayout, it expects all three rects to be assigned.
        /// </summary>
        protected virtual void SetSideButtonSectionVisibility(bool leftVisible, bool rightVisible)
        {
            Debug.LogError("er");
            if (leftVisible && rightVisible)
            {
                centerSection.anchoredPosition = new Vector2(0f, centerSection.anchoredPosition.y);
                centerSection.sizeDelta = new Vector2(-leftSideButtonSectionWidth * 2f, centerSection.sizeDelta.y);
            }
            else if (leftVisible)
            {
                centerSection.anchoredPosition = new Vector2(leftSideButtonSectionWidth / 2f, centerSection.anchoredPosition.y);
                centerSection.sizeDelta = new Vector2(-leftSideButtonSectionWidth, centerSection.sizeDelta.y);
            }
            else if (rightVisible)
            {
                centerSection.anchoredPosition = new Vector2(-rightSideButtonSectionWidth / 2f, centerSection.anchoredPosition.y);
                centerSection.sizeDelta = new Vector2(-rightSideButtonSectionWidth, centerSection.sizeDelta.y);
            }
            else
            {
                centerSection.anchoredPosition = new Vector2(0f, centerSection.anchoredPosition.y);
                centerSection.sizeDelta = new Vector2(0f, centerSection.sizeDelta.y);
            }
            
            leftButtonSection.gameObject.SetActiveWithCheck(leftVisible);
            rightButtonSection.gameObject.SetActiveWithCheck(rightVisible);
        }

        /// <summary>
        /// Slides the buttons over 0.3 seconds, and the first matching branch wins: construction or
        /// focus view, then editor mode, then a rush-hour level, then the default case. SetLink
        /// ties each tween to this GameObject so it is killed when the view is destroyed.
        /// </summary>
        private void UpdateAboveBarButtonsPosition()
        {
            if (aboveBarButtonsSection == null)
            {
                return;
            }
            // The UI scale cancels out, which leaves -150 times UICorrectionFactor, e.g. -150 with
            // a factor of 1.
            float buildingScreensEdge =
                -150f / Utils.UiScalingUtils.GetUiScale() *
                (Utils.UiScalingUtils.GetUiScale() * OurUiScaler.UICorrectionFactor);
            if (Ctx.Deps.ConstructionController.InConstructionMode || Ctx.Deps.FocusViewController.IsFocusViewActive())
            {
                aboveBarButtonsSection.DOAnchorPos(new Vector2(buildingScreensEdge, aboveBarButtonsSection.anchoredPosition.y), 0.3f).SetLink(gameObject).Play() ;
            }
            else if (Ctx.Deps.CurrentMode == GameMode.Editor)
            {
                if (aboveBarButtonsSection == null)
                {
                    return;
                }
                aboveBarButtonsSection
                    .DOAnchorPos(new Vector2(0, aboveBarButtonsSection.anchoredPosition.y), 0.3f)
                    .SetLink(gameObject).Play() ;
            }
            else if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Level.ScoringModel.RushHour)
            {
                aboveBarButtonsSection.DOAnchorPos(new Vector2(buildingScreensEdge, aboveBarButtonsSection.anchoredPosition.y), 0.3f).SetLink(gameObject).Play() ;
            }
            else
            {
                // True when the overview panel is shown both by itself and according to the
                // interface controller, or when the train detail is shown; a missing
                // ActiveDetailPanel counts as false.
                bool openedStationOrCargo = (Ctx.Deps.ActiveDetailPanel?.OverviewPanel.IsShownSelf() == true && Ctx.Deps.InterfaceController.OverviewPanelShown) || Ctx.Deps.ActiveDetailPanel?.TrainDetail.IsShownSelf() == true;

                // needing to add UiScale is a bit ugly, but it's simpler than finding the actual edge of the screen
                float rightScreenEdge = (-400f / Utils.UiScalingUtils.GetUiScale()) * (Utils.UiScalingUtils.GetUiScale() * OurUiScaler.UICorrectionFactor);
                // With such a panel open the buttons go to the larger offset of -400 times the
                // correction factor; otherwise they go to the -150 edge used by the building
                // screens.
                aboveBarButtonsSection.DOAnchorPos(new Vector2(openedStationOrCargo ? rightScreenEdge : buildingScreensEdge, aboveBarButtonsSection.anchoredPosition.y), 0.3f).SetLink(gameObject).Play() ;
            }
        }

        /// <summary>
        /// Removes the same handlers Awake added, so the event manager keeps no reference to a
        /// destroyed view.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Ctx.Deps.EventManager.InterfaceConfigurationChanged -= UpdateAboveBarButtonsPosition;

            Ctx.Deps.EventManager.EditorTimetablePanelSizeChanged -= UpdateAboveBarButtonsPosition;
        }
    }
}
