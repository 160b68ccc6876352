/*
 * Info panel entry that pairs a station info panel with a station visit row and highlights that
 * visit while the pointer is over it.
 */
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.FocusViews.Placeables {
	public class StationVisitWithTimelineView : InfoPanelView, IPointerEnterHandler, IPointerExitHandler {
		[SerializeField]
		private StationVisitView stationVisitView;

		[SerializeField]
		private StationInfoPanelView stationInfoPanelView;

		private StationVisitWithTimelinePanelModel stationModel;
		/// <summary>
		/// The cast throws unless the model is a StationVisitWithTimelinePanelModel; dragging is
		/// turned off so the visit row cannot be moved from here.
		/// </summary>
		public override void Init(InfoPanelModel model) {
			base.Init(model);
			stationModel = (StationVisitWithTimelinePanelModel) model;
			stationInfoPanelView.Init(stationModel.InfoPanelModel);
			stationVisitView.SetPlaceable(stationModel.VisitModel);
			stationVisitView.DragEnabled = false;
		}
		
		public void OnPointerEnter(PointerEventData eventData) {
			stationModel.HighlightVisit();
		}

		public void OnPointerExit(PointerEventData eventData) {
			stationModel.ClearHighlightVisit();
		}
	}
}
