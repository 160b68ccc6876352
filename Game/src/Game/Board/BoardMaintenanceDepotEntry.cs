/*
 * Adds a configure context action, the maintenance marker's construction progress and
 * depot-specific input handling to a board connection entry for a maintenance depot. The context
 * action is built once in Awake. It is registered with the shared controller on pointer enter and
 * unregistered on pointer exit and on destroy, so its keybind is offered only while the entry is
 * hovered. Pointer and secondary input go to the base entry first and are then forwarded to the
 * depot's own board object. A primary click either picks the depot as a route destination or opens
 * its configuration view.
 */
using Game.Hud.ContextActions;
using Game.FocusViews;
using Game.Context;
using InputControl;
using UnityEngine;
using UnityEngine.EventSystems;
using Game.Railroad;
using Utils;

namespace Game.Board {
  public class BoardMaintenanceDepotEntry : BoardConnectionEntry<MaintenanceDepotEntry> {
    public Hud.Tooltip Tooltip;

    [Header("Maintenance")]
    [SerializeField]
    MaintenanceMarker maintenanceMarker;

    /// <summary>
    /// The same instance built in Awake is passed to every register and unregister call.
    /// </summary>
    ContextAction configureContextAction;

    public override bool HasConfiguration { get { return true; } }

    /// <summary>
    /// Explicit cast of the base node: a null node yields null, and a node of another type throws.
    /// </summary>
    public MaintenanceDepotEntry DepotEntry { get { return (MaintenanceDepotEntry)Node; } }

    protected override void Awake() {
      base.Awake();
      configureContextAction = new ContextAction(
        InputActionReferences.For(Ctx.Deps.InputActions.GameControls.PrimaryAction),
        new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "keybind_Configure"),
        false
      );
    }

    protected override void OnDestroy() {
      base.OnDestroy();
      Ctx.Deps.ContextActionController.UnregisterContextAction(configureContextAction);
    }

    protected override void OnUiUpdate() {
      base.OnUiUpdate();
      // Runs on each UI update, so the marker tracks construction progress through the base class
      // helper.
      DriveConstructionMarker(maintenanceMarker);
    }

    public override void OnConstructionCompleted() {
      base.OnConstructionCompleted();
      // The marker is optional; once construction finishes its progress ring is hidden.
      if (maintenanceMarker != null) {
        maintenanceMarker.SetProgressActive(false);
      }
    }

    public override bool OnConfigureAction() {
      Ctx.Deps.FocusViewController.ShowView<MaintenanceDepot>(new MaintenanceDepotConfigurationFocusView(), DepotEntry.MaintenanceDepot);
      // True reports the action as handled.
      return true;
    }

    public override void Refresh() {
      base.Refresh();
    }

    public override void OnPointerEnter(PointerEventData eventData) {
      base.OnPointerEnter(eventData);
      // Each link may be missing; a null anywhere skips the forward, but the context action is
      // still registered.
      DepotEntry?.MaintenanceDepot?.BoardMaintenanceDepot?.OnPointerEnter(eventData);
      Ctx.Deps.ContextActionController.RegisterContextAction(configureContextAction);
    }

    public override void OnPointerExit(PointerEventData eventData) {
      // Forwarding happens before base exit, the reverse of the enter order.
      DepotEntry?.MaintenanceDepot?.BoardMaintenanceDepot?.OnPointerExit(eventData);
      base.OnPointerExit(eventData);
      Ctx.Deps.ContextActionController.UnregisterContextAction(configureContextAction);
    }

    public override bool OnPrimaryAction() {
      if (base.OnPrimaryAction()) {
        return true;
      }
      // Only a route-destination highlight routes the click. Any other state opens configuration
      // and returns true.
      if (State == VisualState.HighlightedForRouteDestination) {
        // When the selection controller consumes the click, the method returns false without
        // routing or raising NodeClicked.
        if (Ctx.Deps.SelectionController.CheckAndExecuteSelection(DepotEntry.MaintenanceDepot)) {
          return false;
        }
        Ctx.Deps.RoutingController.NodeSelectedForRoute(DepotEntry.MaintenanceDepot);
      } else {
        return OnConfigureAction();
      }
      // Reached only on the routing path.
      Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, new object[] { DepotEntry });
      return false;
    }

    public override bool OnSecondaryAction() {
      if (base.OnSecondaryAction()) {
        return true;
      }
      // If the depot's board object consumes the action, the detail panel is not opened.
      if (DepotEntry?.MaintenanceDepot?.BoardMaintenanceDepot != null && DepotEntry.MaintenanceDepot.BoardMaintenanceDepot.OnSecondaryAction()) {
        return true;
      }
      // Fallback when nothing consumed the action; the result is still reported as not consumed.
      Ctx.Deps.DetailPanelController.ShowDetailPanel<MaintenanceDepot>(
        DepotEntry.MaintenanceDepot, null
      );
      return false;
    }
  }
}
