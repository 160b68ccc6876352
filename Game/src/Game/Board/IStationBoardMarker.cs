/*
 * Declares what a station-board marker offers callers: turning a highlight on and off, two
 * settable presentation flags, and its world-space extent as a Unity Bounds.
 */
using Game.Schedule;
using UnityEngine;

namespace Game.Board
{
  public interface IStationBoardMarker
  {
    void Highlight();
    void ClearHighlight();

    bool SignEnabled { get; set; }
    bool FocusPresentation { get; set; }
    Bounds GetBounds();
  }
}
