using System;
using System.Collections.Generic;
using Game.FocusViews.Placeables;
using Game.Hud.InGame.InfoPanel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.InGame.PanelControllers
{
    public interface IInfoPanelsController
    {
        /// <summary>
        /// A negative autoCloseTime, the default of -1, is the value passed when the caller gives
        /// no auto-close time.
        /// </summary>
        void ShowNotificationInfoPanel(string title, string text, Action onClickCallback = null, Bounds? focusLocation = null, 
            float autoCloseTime = -1f, InfoPanelModel.PanelLocation panelLocation = InfoPanelModel.PanelLocation.Preferred);

        void ShowNotificationInfoPanel(InfoPanelsController.NotificationData notificationData, InfoPanelModel.PanelLocation panelLocation = InfoPanelModel.PanelLocation.Preferred);
        void RemoveInfoPanel(InfoPanelModel model);

        T GetInfoPanel<T>(InfoPanelModel model) where T : InfoPanelView;

        /// <summary>
        /// Raises this panel to scaled size, used for mouse focus mixing.
        /// </summary>
        void ElevateInfoPanel(InfoPanelModel.PanelLocation location);

        void CancelInfoPanelElevation(InfoPanelModel.PanelLocation location);

        void HighlightPotentialDropLocation(InfoPanelModel.PanelLocation highlightedLocation);

        void ClearDropLocationHighlights();

        /// <summary>
        /// Used by non-prefered panel holders, which copy their incoming model and move to/away from prefered location panels.
        /// In such case, panel closes itself and expects controller to create and move a new on similar to drag and drop but wihtout mouse interactions.
        /// </summary>
        void MoveInfoPanel(InfoPanelModel.PanelLocation fromLocation, InfoPanelModel.PanelLocation toLocation, InfoPanelView panelToMove, float screenPositionY);

        /// <summary>
        /// Used primarily by prefered location panels to change the list order of incoming panels.
        /// </summary>
        void ChangePanelOrder(InfoPanelModel.PanelLocation panelLocation, InfoPanelView panelToMove, float screenPositionY);

        /// <summary>
        /// Removes every panel with the given ownership, so a caller can drop all panels it created
        /// at once.
        /// </summary>
        void RemovePanelsByOwnership(InfoPanelModel.PanelOwnership panelOwnership);

        void ShowInfoPanel(InfoPanelModel model);
        /// <summary>
        /// The terminator is a caller-supplied predicate taking no arguments, passed alongside the
        /// list of models to show.
        /// </summary>
        void ShowInfoPanelsPerFrame(List<InfoPanelModel> model, Func<bool> terminator);
        List<T> GetInfoPanelModels<T>() where T : InfoPanelModel;
        void Clear();
        /// <summary>
        /// Without a location argument the placeable is converted to the Board location.
        /// </summary>
        void ConvertPlaceable(InfoPanelPlaceable infoPanelPlaceable, InfoPanelModel.PanelLocation newLocation = InfoPanelModel.PanelLocation.Board);

        /// <summary>
        /// Used to scroll the info view when the info panels are shorter than the container.
        /// </summary>
        void Scroll(InfoPanelModel.PanelLocation infoPanelLocation, PointerEventData data);
    }
}
