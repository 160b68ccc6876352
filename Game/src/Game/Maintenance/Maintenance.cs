/*
 * Defines four maintenance health levels and the overlay controller contract. The controller
 * shows, hides, toggles and refreshes the overlay, and exposes balance and colour profiles. It is
 * also notified when service is entered or exited at a node.
 */
using Game.Building;
using Game.Configuration;
using Game.Maintenance.Routes;
using Game.Railroad;
using Multiplayer;
using Serilog;
using UnityEngine;

namespace Game.Maintenance
{
  /// <summary>
  /// The declared order runs from Healthy, which is 0, to Malfunctioned, which is 3.
  /// </summary>
  public enum MaintenanceStatus
  {
    Healthy,
    Degraded,
    Critical,
    Malfunctioned
  }

  public interface IMaintenanceOverlayController
  {
    bool IsOverlayActive { get; }
    MaintenanceBalanceProfile BalanceProfile { get; }
    MaintenanceColorsProfile ColorsProfile { get; }
    void ToggleOverlay();
    void ShowOverlay();
    void HideOverlay();
    void RefreshOverlay();
    void NotifyServiceEntered(Node node);
    void NotifyServiceExited(Node node);
  }
}
