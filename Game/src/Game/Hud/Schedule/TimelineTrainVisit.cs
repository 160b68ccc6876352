/*
 * Draws one train's visit as a clickable bar on a schedule timeline, with a popup naming the
 * train. Init binds a train, which may be null, and a StationVisit. UpdateVisit then picks the bar
 * color and sets the warning icon, tooltip, incoming icon and blink loop. The highlight follows
 * the global train highlighted and selected events, which Awake subscribes and OnDestroy removes
 * along with both tweens. Pointer enter and exit toggle the train's IsHighlighted flag and open or
 * close the popup and a VisitTimelinePlaceable panel.
 */
using System;
using DG.Tweening;
using Game.FocusViews;
using Game.Placeables.Items;
using Game.Schedule;
using Game.Train;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Schedule {
  public class TimelineTrainVisit : Controller.AbstractUiView {
    [SerializeField] ObjectButton trainVisitButton;
    [SerializeField] GameObject trainNamePopup;
    [SerializeField] Canvas trainNamePopupCanvas;
    [SerializeField] TextMeshProUGUI trainNamePopupText;
    [SerializeField] GameObject incommingTrainIcon;
    [SerializeField] GameObject warningIcon;
    [SerializeField] Tooltip overlappingTooltip;
    [SerializeField] GameObject trialTrainIndicator;

    /// <summary>
    /// Built once in Awake and replayed with Restart on hover; OnKill clears the field, so the
    /// null-conditional Kill in OnDestroy skips it.
    /// </summary>
    DG.Tweening.Tweener hoverAnimation;
    /// <summary>
    /// Highlights for 1 s and clears for 1 s, a 2 s cycle without end; UpdateVisit plays and pauses
    /// it.
    /// </summary>
    DG.Tweening.Sequence blinkAnimation;

    Color passingColor;
    Color pastColor;
    Color stoppingColor;
    Color conflictColor;
    Color currentColor;

    /// <summary>
    /// Returns early on an equal color, so UpdateVisit can assign on every refresh without calling
    /// ChangeDefaultColor again.
    /// </summary>
    public Color CurrentColor {
      get => currentColor;
      set {
        if (value == currentColor) {
          return;
        }

        currentColor = value;
        trainVisitButton.ChangeDefaultColor(currentColor);
      }
    }

    public Train.Train Train { get; private set; }
    public StationVisit DisplayedVisit { get; private set; }
    /// <summary>
    /// Init resets it to false, and the owner sets it afterwards; UpdateVisit and UpdateHighlight
    /// read it.
    /// </summary>
    [HideInInspector] public bool OverlappingOther;

    /// <summary>
    /// Passed as PanelAnchorPosition to the VisitTimelinePlaceable created on hover.
    /// </summary>
    TimelinePlaceable.PanelPosition timelineHoverPosition = TimelinePlaceable.PanelPosition.Middle;

    protected override void Awake() {
      base.Awake();

      trainNamePopup.SetActive(false);

      hoverAnimation = RectTransform.DOPunchScale(new Vector3(0.09f, 0.09f, 0), 0.2f).SetAutoKill(false).OnKill(() => hoverAnimation = null);
      blinkAnimation = DOTween.Sequence().AppendCallback(() => trainVisitButton.Highlight()).AppendInterval(1f).AppendCallback(() => trainVisitButton.ClearHighlight()).AppendInterval(1f).SetLoops(-1).SetAutoKill(false).OnKill(() => blinkAnimation = null);

      // Loads the palette now; ColorPreferenceChanged reloads it later.
      UpdateColors();
      
      Deps.EventManager.ColorPreferenceChanged += UpdateColors;
      Deps.EventManager.TrainHighlightedStateChanged += UpdateHighlight;
      Deps.EventManager.TrainSelectedStateChanged += UpdateHighlight;
    }

    /// <summary>
    /// Handles both train events and is also called by Init. With no event train or no bound train
    /// it only hides the popup. Other trains are ignored. A visit that overlaps another is never
    /// highlighted.
    /// </summary>
    void UpdateHighlight(Train.Train train) {
      if (train == null || Train == null) {
        trainNamePopup.SetActiveWithCheck(false);
        return;
      }
      
      if (train != Train) {
        return;
      }

      if (!OverlappingOther) {
        if (train.IsHighlighted || train.IsSelected) {
          trainVisitButton.Highlight();
          return;
        }
      }
      
      trainVisitButton.ClearHighlight();
    }

    /// <summary>
    /// train may be null, and the prototype indicator then stays off through the ?? fallback.
    /// UpdateHighlight syncs with the train's current highlight state.
    /// </summary>
    public void Init(Train.Train train, StationVisit displayedVisit, bool extra) {
      Train = train;
      DisplayedVisit = displayedVisit;
      OverlappingOther = false;
      Extra = extra;
      trialTrainIndicator.SetActiveWithCheck(Train?.IsPrototype ?? false);
      UpdateHighlight(Train);
    }

    public bool Extra { get; set; }

    /// <summary>
    /// Colors in order of precedence: overlap error, Extra, no train, past, then passing or
    /// stopping. Past means the train has no actual visits or is on board, and To + 1 min is before
    /// the current time. For example, To 10:00 with current time 10:02 gives the past color. If
    /// GameControllers is null the lifted comparison is false, so the visit is not past.
    /// </summary>
    public void UpdateVisit() {
      if (OverlappingOther) {
        CurrentColor = Context.Ctx.Deps.Colors.ContentErrorColor;
      } else if (Extra) {
        CurrentColor = Context.Ctx.Deps.Colors.TimelineCurrentColor;
      } else if (Train == null) {
        CurrentColor = OverlappingOther ? conflictColor : Deps.Colors.ContentHighlightColor;
      } else {
        if ((Train.ActualVisits.Count == 0 || Train.OnBoard) && DisplayedVisit.To.Add(TimeSpan.FromMinutes(1)) < Deps.GameControllers?.TimeController.CurrentTime) {
          CurrentColor = pastColor;
        } else {
          CurrentColor = DisplayedVisit.NonStop ? passingColor : stoppingColor;
        }
      }

      warningIcon.SetActiveWithCheck(OverlappingOther);
      overlappingTooltip.enabled = OverlappingOther;

      // Bars narrower than 14 units never show the icon. Otherwise it shows only when the
      // displayed visit equals Train.FirstScheduled, and every other branch hides it.
      if (RectTransform.sizeDelta.x < 14) {
        incommingTrainIcon.SetActiveWithCheck(false);
      }else if (Train == null) {
        incommingTrainIcon.SetActiveWithCheck(false);
      } else if (Train.FirstScheduled.Equals(DisplayedVisit)) {
        incommingTrainIcon.SetActiveWithCheck(true);
      } else if (Train.LastScheduled.Equals(DisplayedVisit)) {
        incommingTrainIcon.SetActiveWithCheck(false);
      } else if (Train.NextStationVisit() != null) {
        incommingTrainIcon.SetActiveWithCheck(false);
      } else {
        incommingTrainIcon.SetActiveWithCheck(false);
      }

      // Blinks only while this is the train's first scheduled visit and the train is among the
      // station's waiting trains. Pausing also clears the highlight, so the button does not stay
      // lit from half a cycle.
      if (Train != null && Train.FirstScheduled.Equals(DisplayedVisit) && DisplayedVisit.Station.WaitingTrains.Contains(Train)) {
        if (blinkAnimation.IsActive() && !blinkAnimation.IsPlaying()) {
          blinkAnimation.Play();
        }
      } else if (blinkAnimation.IsActive() && blinkAnimation.IsPlaying()) {
        blinkAnimation.Pause();
        trainVisitButton.ClearHighlight();
      }
    }

    /// <summary>
    /// Lets the owner set the order in which popup canvases stack.
    /// </summary>
    public void SetPopupSortingOrder(int sortingOrder) {
      trainNamePopupCanvas.sortingOrder = sortingOrder;
    }

    public void SetTimelineHoverPosition(TimelinePlaceable.PanelPosition hoverPosition) {
      timelineHoverPosition = hoverPosition;
    }

    void OnDestroy() {
      Deps.EventManager.ColorPreferenceChanged -= UpdateColors;
      Deps.EventManager.TrainHighlightedStateChanged -= UpdateHighlight;
      Deps.EventManager.TrainSelectedStateChanged -= UpdateHighlight;

      hoverAnimation?.Kill(true);
      blinkAnimation?.Kill(true);
    }

    void UpdateColors() {
      passingColor = Deps.Colors.TimelinePassingColor;
      stoppingColor = Deps.Colors.TimelineStoppingColor;
      pastColor = Deps.Colors.TimelinePastColor;
      conflictColor = Deps.Colors.ContentErrorColor;
    }

    /// <summary>
    /// With no train, restores the offered-contract focus view's default bottom bar, if that view
    /// is active. Otherwise it hands the click to the train's primary action.
    /// </summary>
    public void TrainVisitClicked() {
      if (Train == null) {
        if (Context.Ctx.Deps.FocusViewController.IsFocusViewActive<OfferedContractFocusView>()) {
          var view = Context.Ctx.Deps.FocusViewController.GetView<OfferedContractFocusView>();
          Context.Ctx.Deps.UI.BottomBarController.ShowBottomBar(view.DefaultBottomBarModel);
        }
      }
      else {
        Train.OnPrimaryAction();
      }
    }

    /// <summary>
    /// Holds at most one panel per visit view, created on hover and destroyed in ClearTrainPopup.
    /// </summary>
    VisitTimelinePlaceable visitTimelinePlaceable;
    void ShowTrainPopup() {
      trainVisitButton.Highlight();
      trainNamePopupText.text = Train.ReportingNumber;
      trainNamePopup.SetActive(true);

      // The panel is created only when none exists and the train has a contract leg whose contract
      // is not REJECTED. Its offset is 25 × scale up plus half the width × scale right; a 40-wide
      // bar at scale 1 gives (20, 25).
      if (visitTimelinePlaceable == null && Train.ContractLeg != null && Train.ContractLeg.Contract.Status != Contract.ContractStatus.REJECTED) {
        visitTimelinePlaceable = new VisitTimelinePlaceable(Train, DisplayedVisit) { PanelAnchorPosition = timelineHoverPosition };
        Context.Ctx.Deps.PlaceableController.PlaceCoroutine(visitTimelinePlaceable, transform.position + 25f * transform.lossyScale.y * Vector3.up + RectTransform.sizeDelta.x / 2 * transform.lossyScale.x * Vector3.right, gameObject);
      }
    }

    void ClearTrainPopup() {
      trainNamePopup.SetActive(false);

      if (visitTimelinePlaceable != null) {
        visitTimelinePlaceable.Destroy();
        visitTimelinePlaceable = null;
      }

      // PointerExited has already cleared IsHighlighted, so in practice only a selected train
      // keeps the button lit.
      if (Train.IsSelected || Train.IsHighlighted) {
        return;
      }

      trainVisitButton.ClearHighlight();
    }

    public void PointerEntered() {
      if (Train == null) {
        return;
      }

      // Without a train, enter and exit do nothing; with one, the punch-scale plays again from the
      // start.
      hoverAnimation.Restart();

      Train.IsHighlighted = true;
      ShowTrainPopup();
    }

    public void PointerExited() {
      if (Train == null) {
        return;
      }

      Train.IsHighlighted = false;
      ClearTrainPopup();
    }
  }
}
