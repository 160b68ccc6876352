/*
 * Board-side view of a track accessory: it toggles an optional condition tint, shows a warning
 * object while the underlying accessory's configuration is invalid, and offers a configure action
 * while hovered. Primary clicks that the base does not handle clear the routing selection, open
 * configuration and raise a node-clicked event. Secondary clicks either open the detail panel or
 * reset allocation state.
 */
using System;
using Game.Hud.ContextActions;
using Game.Railroad;
using Utils;
using Game.Context;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Game.Board
{
	public abstract class BoardTrackAccessory : BoardPoint
	{
		// Maintenance overlay: a sprite over the element coloured by its condition.
		[SerializeField] private SpriteRenderer conditionTint;

		/// <summary>
		/// The tint sprite is optional; both tint setters do nothing when it is not assigned.
		/// </summary>
		public void SetConditionTintActive(bool active)
		{
		    if (conditionTint == null) return;
		    conditionTint.gameObject.SetActive(active);
		}

		public void SetConditionTintColor(Color color)
		{
		    if (conditionTint == null) return;
		    conditionTint.color = color;
		}

		public const float PositionYOffset = 29f;

		public override Vector3 PlacingOffset => new Vector3(0, SensorYOffset, -0.15f);

		public virtual float SensorYOffset => 0;

		/// <summary>
		/// Direct cast, so a Node of another type throws instead of yielding null.
		/// </summary>
		public TrackAccessory TrackAccessory => (TrackAccessory)Node;

		public GameObject InvalidConfiguration;

		private ContextAction configureContextAction;

		protected override bool CanBeSelectedForDetail => true;
		public override bool HasConfiguration => true;

		[Obsolete("Done in RailroadNodePlaceable")]
		public void Init(Vector2 point)
		{
			Vector3 pos = GameBoard.ScalePoint(point);
			transform.position = pos + PlacingOffset;

			OnPlaced();
		}

		protected override void Awake()
		{
			base.Awake();
			// Built once per instance so the same object can be registered on hover and
			// unregistered on pointer exit.
			configureContextAction = new ContextAction(
				InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrimaryAction),
				new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "keybind_Configure"));
		}

		public override void Refresh()
		{
			base.Refresh();

			// Ghost previews never show the invalid-configuration warning.
			if (this.State == VisualState.Ghost)
			{
				this.InvalidConfiguration.SetActive(false);

				return;
			}

			if (this.TrackAccessory == null || this.InvalidConfiguration == null)
			{
				return;
			}

			this.InvalidConfiguration.SetActive(!this.TrackAccessory.ConfigurationIsValid);
		}

		public override Bounds GetBounds()
		{
			return this.SpriteRenderer.bounds;
		}

		public override void Clear()
		{
			// The warning is hidden even when already cleared; only the base clearing is skipped
			// on a repeat call.
			this.InvalidConfiguration.SetActive(false);

			if (this.IsCleared)
			{
				return;
			}

			base.Clear();
		}

		protected override void RegisterContextActions(PointerEventData eventData)
		{
			base.RegisterContextActions(eventData);

			Ctx.Deps.ContextActionController.RegisterContextAction(configureContextAction);
		}

		public override void OnPointerExit(PointerEventData eventData)
		{
			base.OnPointerExit(eventData);
			Ctx.Deps.ContextActionController.UnregisterContextAction(configureContextAction);
		}

		public override bool OnPrimaryAction()
		{
			// A true result from the base means it handled the click, so configuration and the
			// click event are skipped.
			if (base.OnPrimaryAction())
			{
				return true;
			}

			Ctx.Deps.RoutingController.ClearSelection();
			OnConfigureAction();
			Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, TrackAccessory);

			return false;
		}

		public override bool OnSecondaryAction()
		{
			if (base.OnSecondaryAction())
			{
				return true;
			}

			// With the modifier held, a secondary click opens the detail panel instead of
			// resetting allocations.
			if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
			{
				Ctx.Deps.RoutingController.ClearSelection();
				Ctx.Deps.DetailPanelController.ShowDetailPanel(TrackAccessory);

				return true;
			}

			// An accessory with no owner resets only its own allocation; with an owner, the owner
			// and each of its accessories are reset together.
			if (this.TrackAccessory.BelongsTo == null)
			{
				this.TrackAccessory.ResetAllocationState();
			}

			// Only reset if there is no logic(like a train) that will refresh the state anyway
			else if (this.TrackAccessory.BelongsTo.Trains.Count == 0)
			{
				this.TrackAccessory.BelongsTo.ResetAllocationState();

				this.TrackAccessory.BelongsTo.TrackAccessories.ForEach(trackAccessory => trackAccessory.ResetAllocationState());
			}

			return false;
		}
	}
}
