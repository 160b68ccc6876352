/*
 * Turns a TimelinePlaceable's Stops into a row of TimelinePart instances. ShowTimeline and changes
 * to the colored-sign setting only set a dirty flag. Update then rebuilds at most once per frame:
 * it destroys the holder's children, creates one part per stop and adds an intermission part
 * before the next leg's first stop. The background is turned on at the end of the frame after
 * enabling or placing.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Controller;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Extensions;

namespace Game.Hud.Schedule {
  public class TimelineView : BoardPlaceable {
    [SerializeField] GameObject background;
    [SerializeField] protected RectTransform rectTransform;
    [SerializeField] TimelinePart timelinePartPrefab;
    [SerializeField] protected RectTransform stationVisitsHolder;
    [SerializeField] protected GameObject shuntingCommandsQueueSpacer; 

    readonly List<TimelinePart> simpleDestinationList = new();
    /// <summary>
    /// Batches rebuild requests so several in one frame cause a single rebuild in Update.
    /// </summary>
    bool dirty;
    /// <summary>
    /// Last seen ColoredStationSigns value; a rebuild is requested only when it flips.
    /// </summary>
    bool coloredBackground;
    
    Placeables.Items.TimelinePlaceable timelinePlaceable;

    protected virtual void OnEnable() {
      Context.Ctx.Deps.EventManager.InterfaceConfigurationChanged += InterfaceConfigurationChanged;
      // Run once on enable to catch changes made while the view was disabled.
      InterfaceConfigurationChanged();

      StartCoroutine(ActivateBackgroundDelayed());
    }
    protected virtual void OnDisable() {
      Context.Ctx.Deps.EventManager.InterfaceConfigurationChanged -= InterfaceConfigurationChanged;
    }
    public override void SetPlaceable(Placeables.IPlaceable placeable) {
      base.SetPlaceable(placeable);
      if (gameObject.activeInHierarchy) {
        // Started only when the view is active, because Unity refuses to start coroutines on
        // inactive objects.
        StartCoroutine(ActivateBackgroundDelayed());
      }
    }
    protected virtual IEnumerator ActivateBackgroundDelayed() {
      
      yield return new WaitForEndOfFrame();
      background.SetActiveWithCheck(true);
    }


    void InterfaceConfigurationChanged() {
      var previousColoredBackground = coloredBackground;
      coloredBackground = Context.Ctx.Deps.InterfaceController.ColoredStationSigns;
      if (previousColoredBackground != coloredBackground)
      {
        dirty = true;
      }
    }

    protected virtual void ShowTimeline(Placeables.Items.TimelinePlaceable timelinePlaceable) {
      this.timelinePlaceable = timelinePlaceable;
      dirty = true;
    }

    protected virtual void Update() {
      // Nothing is built until ShowTimeline has supplied a placeable.
      if (timelinePlaceable == null) {
        return;
      }
      
      if (dirty) {
        RecreateDestinations();
        dirty = false;
      }
    }

    /// <summary>
    /// Left, Middle and Right map to pivots (0,0), (0.5,0) and (1,0), all on the bottom edge; any
    /// other value leaves the pivot unchanged.
    /// </summary>
    protected virtual void SetPanelAnchorPosition() {
      switch (timelinePlaceable.PanelAnchorPosition) {
        default:
          return;
        case Placeables.Items.TimelinePlaceable.PanelPosition.Left:
          rectTransform.SetPivot(Vector2.zero);
          break;
        case Placeables.Items.TimelinePlaceable.PanelPosition.Middle:
          rectTransform.SetPivot(new Vector2(0.5f, 0f));
          break;
        case Placeables.Items.TimelinePlaceable.PanelPosition.Right:
          rectTransform.SetPivot(Vector2.right);
          break;
      }
    }

    /// <summary>
    /// With NextLegFirstStationStopIdx = 3, the parts are stops 0–2, an intermission, then stop 3
    /// onward. Stop 0 gets the first layout and stop TerminusIdx gets the last; every other stop,
    /// including any after the terminus, is a middle stop.
    /// </summary>
    void RecreateDestinations() {
      if (timelinePlaceable == null) {
        return;
      }
      ClearDestinations();

      var idx = 0;
      foreach (var stop in timelinePlaceable.Stops) {
        if (timelinePlaceable.NextLegFirstStationStopIdx == idx) {
          var intermissionPart = Instantiate(timelinePartPrefab, stationVisitsHolder);
          intermissionPart.SetIntermission(timelinePlaceable);
          simpleDestinationList.Add(intermissionPart);
        }
        var simpleDestinationPart = Instantiate(timelinePartPrefab, stationVisitsHolder);
        var isFirstStationStop = idx == 0;
        var isLastStationStop = idx == timelinePlaceable.TerminusIdx;
        simpleDestinationPart.SetDestination(stop, isFirstStationStop, isLastStationStop, timelinePlaceable);
        simpleDestinationList.Add(simpleDestinationPart);
        idx++;
      }
    }

    void ClearDestinations() {
      // Destroys every child of the holder, not just the parts in the list.
      stationVisitsHolder.DestroyChildren();
      simpleDestinationList.Clear();
    }
  }
}
