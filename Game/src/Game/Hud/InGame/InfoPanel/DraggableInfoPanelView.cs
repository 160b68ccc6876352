using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Hud.InGame.InfoPanel
{
	/// <summary>
	/// An info panel the user can drag freely on the board or dock on the left or right edge; the
	/// drop side comes from the pointer's x position.
	/// </summary>
	public class DraggableInfoPanelView : Controller.AbstractUiView, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		/// <summary>
		/// Width of each edge zone in pixels at 100% UI scale; GetPanelLocationFromPosition scales
		/// it to the current UI scale.
		/// </summary>
		private const float SideThreshold = 600; // at 100% canvas scale

		protected InfoPanelModel model;

		private InfoPanelModel.PanelLocation lastNewDropLocation;

		private Vector2 positionBeforeDrag;

		private bool beingDragged = false;

		protected override void Awake()
		{
			base.Awake();
			// A keyboard action during a drag ends the drag, so the panel is not left stuck
			// mid-drag.
			InputSystem.onActionChange += OnActionChange;
		}

		protected virtual void OnDestroy()
		{
			InputSystem.onActionChange -= OnActionChange;
		}

		private void OnActionChange(object changedObject, InputActionChange change)
		{
			if ((changedObject is InputAction action) == false) return;
			// Only actions whose active control belongs to a keyboard end the drag; other devices
			// and actions with no active control are ignored.
			if ((action.activeControl?.parent.device is Keyboard) == false) return;
			if (beingDragged)
			{
				OnEndDrag(new PointerEventData(EventSystem.current) { position = Deps.InputController.GetInteractionPosition() });
			}
		}

		public virtual void Init(InfoPanelModel model)
		{
			this.model = model;
			if (model.PositionOnBoard != null)
			{
				RectTransform.position = model.PositionOnBoard.Value;
			}
		}

		/// <summary>
		/// Triggers a move operation of this panel to the specified location.
		/// </summary>
		/// <param name="panelLocation"> Specified new location. </param>
		public virtual void PanelMoved(InfoPanelModel.PanelLocation panelLocation)
		{
			model.PanelMoved(panelLocation);
		}

		#region Drag

		public void OnBeginDrag(PointerEventData eventData)
		{
			// Locked or non-draggable panels ignore drags; later drag calls are cut off by the
			// beingDragged check.
			if ((model.Locked || model.Draggable == false))
				return;
			positionBeforeDrag = RectTransform.anchoredPosition;
			Deps.UI.InfoPanelsController.ElevateInfoPanel(model.CurrentPanelLocation);
			Deps.UI.InfoPanelsController.HighlightPotentialDropLocation(model.CurrentPanelLocation);
			Deps.EventManager.CameraMovedAction += OnCameraMovedWhileDragging;
			beingDragged = true;
		}

		public void OnDrag(PointerEventData eventData)
		{
			if ((model.Locked || model.Draggable == false) || beingDragged == false)
				return;
			if (model.CurrentPanelLocation == InfoPanelModel.PanelLocation.Board)
			{
				// on the board it can be any 2D position
				Vector2 screenPoint = Deps.MainCamera.WorldToScreenPoint(RectTransform.position);
				// The move goes through screen space so the pointer delta in pixels turns into the
				// right world offset on the camera-space canvas.
				screenPoint += eventData.delta;

				Vector3 newWorldPosition = Deps.MainCamera.ScreenToWorldPoint(screenPoint);
				// The z coordinate is kept so the panel stays at the same depth on the canvas
				// plane.
				newWorldPosition.z = RectTransform.position.z;

				RectTransform.position = newWorldPosition;
			}
			else
			{
				// otherwise it is snapped to the left/right edge of the screen, so only its vertical position can be set
				RectTransform.anchoredPosition += eventData.delta / (UiScalingUtils.GetUiScale() * OurUiScaler.UICorrectionFactor);
			}

			InfoPanelModel.PanelLocation newDropLocation = GetPanelLocationFromPosition(eventData.position.x);

			// Highlights are only refreshed when the target zone changes, not on every drag event.
			if (newDropLocation != lastNewDropLocation)
			{
				Deps.UI.InfoPanelsController.HighlightPotentialDropLocation(newDropLocation);
			}

			lastNewDropLocation = newDropLocation;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if ((model.Locked || model.Draggable == false) || beingDragged == false)
				return;
			Deps.EventManager.CameraMovedAction -= OnCameraMovedWhileDragging;
			Deps.UI.InfoPanelsController.CancelInfoPanelElevation(model.CurrentPanelLocation);
			Deps.UI.InfoPanelsController.ClearDropLocationHighlights();

			InfoPanelModel.PanelLocation newDropLocation = GetPanelLocationFromPosition(eventData.position.x);
			if (newDropLocation == model.CurrentPanelLocation)
			{
				if (newDropLocation != InfoPanelModel.PanelLocation.Board)
				{
					// if the location did not change and it was not a moving info panel the location has to be restored
					RectTransform.anchoredPosition = positionBeforeDrag;

					// the up or down drag of the info panel could have made a change in it's order, so our data structures need to align with this potentially new order
					Deps.UI.InfoPanelsController.ChangePanelOrder(model.CurrentPanelLocation, GetComponent<InfoPanelView>(), eventData.position.y);
				}
			}
			else
			{
				Deps.UI.InfoPanelsController.MoveInfoPanel(model.CurrentPanelLocation, newDropLocation, GetComponent<InfoPanelView>(), eventData.position.y);
			}
			// we want to update the saved position, to be able to reopen the infopanel at the same place it was where it last closed.
			// but we need to account for surprising results in calculations when dragging and closing an infopanel at the same time,
			// because OnEndDrag is called while the object is destroyed.  Set the position before using WorldToScreenPoint.
			Vector3 position = RectTransform.position;
			Vector2 screenPoint = Deps.MainCamera.WorldToScreenPoint(position);
			screenPoint += eventData.delta;
			Vector3 newWorldPosition = Deps.MainCamera.ScreenToWorldPoint(screenPoint);
			newWorldPosition.z = position.z;
			model.PositionOnBoard = newWorldPosition;

			// Cleared last, so the guard at the top of this method stops a second end, for example
			// from the camera callback.
			beingDragged = false;
		}

		private void OnCameraMovedWhileDragging(float distance)
		{
			// happens when we hover an attached station
			// we go through end drag in which we avoid using the delta, so the movement back happens automatically
			PointerEventData eventData = new PointerEventData(EventSystem.current) { position = Deps.InputController.GetInteractionPosition() };

			OnEndDrag(eventData);
		}

		private InfoPanelModel.PanelLocation GetPanelLocationFromPosition(float screenPositionX)
		{
			InfoPanelModel.PanelLocation panelLocation;
			// With a UI scale of 0.78 the zone is exactly 600 pixels wide; at scale 1.56 it
			// becomes 1200.
			float sideThreshold = SideThreshold * UiScalingUtils.GetUiScale() / 0.78f;
			if (screenPositionX <= sideThreshold)
			{
				panelLocation = InfoPanelModel.PanelLocation.Left;
			}
			else if (screenPositionX >= (Screen.width - sideThreshold))
			{
				panelLocation = InfoPanelModel.PanelLocation.Right;
			}
			else
			{
				panelLocation = InfoPanelModel.PanelLocation.Board;
			}
			return panelLocation;
		}
		#endregion
	}
}
