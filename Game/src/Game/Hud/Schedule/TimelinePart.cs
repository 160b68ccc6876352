/*
 * Builds and animates one segment of a stop timeline. The owner calls SetDestination for a stop or
 * SetIntermission for a pause between legs. Each call first hides every layout through
 * ResetDestination and then turns on one layout. Stop segments take their colors from the station
 * sign's name background, and a TrainStopPlaceable is built into timelineStopView. RefreshByState
 * applies the State set from outside to visibility, while Update runs AnimateState every frame
 * when the placeable asks for animation: it flashes lines and stops on a one-second cycle and
 * starts or stops looping fade tweens when this stop's station visit is the one to highlight.
 */
using DG.Tweening;
using Game.FocusViews.Placeables;
using JetBrains.Annotations;
using System.Collections.Generic;
using TMPro;
using static TrainStop;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Schedule {
  using Time = UnityEngine.Time;

  public class TimelinePart : MonoBehaviour {
    [Header("Station Visit View")]
    public TrainStopView timelineStopView;

    [Header("Last destination parts")]
    public GameObject lastDestinationRightLine;

    [Header("Layouts")]
    public GameObject LayoutFirstDestination;
    public GameObject LayoutLastDestination;
    public GameObject LayoutIntermission;
    public GameObject LayoutOmittedDestination;
    public GameObject LayoutMiddleDestination;
    public GameObject StoppingIndicator;
    public GameObject PassingIndicatorShadow;

    [Header("Lines")]
    public List<Image> LeftLines;
    public List<Image> UpLines;
    public List<Image> RightLines;

    [Header("Stop indicators")]
    public List<Image> Stops;
    public Image PassingIndicatorImage;

    [Header("Ui to highlight")]
    [UsedImplicitly]
    public List<Image> UiToHighlight;

    [Header("Urban Circles")]
    public GameObject LeftUrbanCircleShadow;
    public Image LeftUrbanCircle;
    public GameObject RightUrbanCircleShadow;
    public Image RightUrbanCircle;

    [Header("Icons")]
    public GameObject FirstDestinationCyIcon;
    public GameObject LastDestinationCyIcon;

    [Header("Colors")]
    public Color EffectLineColor;

    [Header("Intermission")]
    public TextMeshProUGUI IntermissionDurationText;
    public CachedLocalizedString LsMinutes;
    
    /// <summary>
    /// Holds each image's color from the first time SetEffect touches it while it is active, so
    /// switching an effect off restores that color rather than leaving EffectLineColor.
    /// </summary>
    private readonly Dictionary<Image, Color> defaultColors = new();
    /// <summary>
    /// Holds one looping fade sequence per UiToHighlight image, built in SetDestination.
    /// SetAutoKill(false) keeps them alive so Highlight can replay them; ClearHighlight and
    /// OnDestroy kill them.
    /// </summary>
    private readonly List<DG.Tweening.Sequence> highlightTweens = new();

    /// <summary>
    /// Set by the owner. RefreshByState reads General, Omitted and Hidden; AnimateState reads Next,
    /// Current and Previous.
    /// </summary>
    public DestinationState State = DestinationState.General;
    private Placeables.Items.TimelinePlaceable timelinePlaceable;

    private IStopModel stopModel;
    /// <summary>
    /// True only when SetDestination chose the middle layout, so a return to General restores the
    /// middle layout only for middle stops.
    /// </summary>
    private bool isMiddle;
    private StationSignUi stationSign;
    private DG.Tweening.Sequence highlightAnimation;
    /// <summary>
    /// Lets AnimateState call ClearHighlight once, when a highlighted stop stops matching, instead
    /// of every frame.
    /// </summary>
    private bool isHighlighted;

    public enum DestinationState {
      General,
      Omitted,
      Hidden,
      Next,
      Current,
      Previous
    }

    /// <summary>
    /// Each tween fades to 0.9 alpha in 0.2 s, back to 0 in 0.2 s, then waits 0.4 s, which gives a
    /// 0.8 s cycle repeated without end (SetLoops(-1)).
    /// </summary>
    public void SetDestination(IStopModel stopModel, bool isFirstStationStop, bool isLastStationStop, Placeables.Items.TimelinePlaceable timelinePlaceable) {
      foreach (var image in UiToHighlight) {
        var sequence = DG.Tweening.DOTween.Sequence();
        highlightTweens.Add(sequence);
        sequence
          .Append(image.DOFade(0.9f, 0.2f).SetEase(Ease.InQuad))
          .Append(image.DOFade(0f, 0.2f).SetEase(Ease.InQuad))
          .AppendInterval(0.4f)
          .SetLoops(-1)
          .SetAutoKill(false);
      }
      
      this.timelinePlaceable = timelinePlaceable;
      this.stopModel = stopModel;
      isMiddle = false;
      // Must run before a layout is picked, so nothing shown by an earlier call stays visible.
      ResetDestination();

      // The search includes inactive children because ResetDestination has just deactivated
      // timelineStopView.
      stationSign = timelineStopView.GetComponentInChildren<StationSignUi>(true);

      // First wins over last, so a stop whose index is both 0 and the terminus index gets the
      // first-stop layout.
      if (isFirstStationStop) {
        FirstDestination();
      } else if (isLastStationStop) {
        LastDestination();
      } else {
        isMiddle = true;
        MiddleDestination();
      }

      UpLines.ForEach(image => image.color = stationSign.NameBackgroundImage.color);
      Stops.ForEach(image => image.color = stationSign.NameBackgroundImage.color);
      PassingIndicatorImage.color = stationSign.NameBackgroundImage.color;

      LeftUrbanCircle.color = RightUrbanCircle.color = stationSign.NameBackgroundImage.color;
      // The urban circle shadows show only when the placeable turns on ShowUrbanTimelineSpecials;
      // the circles are recolored either way.
      LeftUrbanCircleShadow.gameObject.SetActiveWithCheck(timelinePlaceable.ShowUrbanTimelineSpecials);
      RightUrbanCircleShadow.gameObject.SetActiveWithCheck(timelinePlaceable.ShowUrbanTimelineSpecials);
    }


    /// <summary>
    /// Leaves stopModel untouched. AnimateState returns before its stopModel check while the
    /// intermission layout is active.
    /// </summary>
    public void SetIntermission(Placeables.Items.TimelinePlaceable timelinePlaceable) {
      this.timelinePlaceable = timelinePlaceable;
      isMiddle = false;
      ResetDestination();
      Intermission();
    }


    /// <summary>
    /// Hides only the layouts, the stop view and the last right line. The indicators, icons and
    /// urban shadows are set by the layout methods and by SetDestination.
    /// </summary>
    private void ResetDestination() {
      LayoutFirstDestination.SetActiveWithCheck(false);
      LayoutLastDestination.SetActiveWithCheck(false);
      LayoutIntermission.SetActiveWithCheck(false);
      LayoutOmittedDestination.SetActiveWithCheck(false);
      LayoutMiddleDestination.SetActiveWithCheck(false);
      timelineStopView.gameObject.SetActiveWithCheck(false);
      lastDestinationRightLine.SetActiveWithCheck(false);
    }

    private void FirstDestination() {
      LayoutFirstDestination.SetActiveWithCheck(true);
      timelineStopView.gameObject.SetActiveWithCheck(true);
      FirstDestinationCyIcon.SetActiveWithCheck(timelinePlaceable.ShowUrbanTimelineSpecials);
      // Wraps stopModel in a new TrainStopPlaceable and passes it to CreateFromBoard together with
      // timelineStopView.
      Placeables.Items.AbstractPlaceable.CreateFromBoard(new TrainStopPlaceable(stopModel), timelineStopView);
    }

    /// <summary>
    /// Reached only through RefreshByState with the Omitted state. It swaps the middle layout for
    /// the omitted one and hides the stop view.
    /// </summary>
    private void OmittedDestination() {
      LayoutMiddleDestination.SetActiveWithCheck(false);
      LayoutOmittedDestination.SetActiveWithCheck(true);
      timelineStopView.gameObject.SetActiveWithCheck(false);
    }

    /// <summary>
    /// Also called by RefreshByState to undo Omitted, and each call builds a new
    /// TrainStopPlaceable. Exactly one of StoppingIndicator and PassingIndicatorShadow is shown,
    /// chosen by NonStop.
    /// </summary>
    private void MiddleDestination() {
      LayoutMiddleDestination.SetActiveWithCheck(true);
      LayoutOmittedDestination.SetActiveWithCheck(false);
      stationSign.gameObject.SetActiveWithCheck(true);
      StoppingIndicator.SetActiveWithCheck(!stopModel.NonStop);
      PassingIndicatorShadow.SetActiveWithCheck(stopModel.NonStop);
      timelineStopView.gameObject.SetActiveWithCheck(true);
      Placeables.Items.AbstractPlaceable.CreateFromBoard(new TrainStopPlaceable(stopModel), timelineStopView);
    }

    private void LastDestination() {
      LayoutLastDestination.SetActiveWithCheck(true);
      timelineStopView.gameObject.SetActiveWithCheck(true);
      LastDestinationCyIcon.SetActiveWithCheck(timelinePlaceable.ShowUrbanTimelineSpecials);
      Placeables.Items.AbstractPlaceable.CreateFromBoard(new TrainStopPlaceable(stopModel), timelineStopView);
    }

    private void Intermission() {
      // Turns off this part's LayoutElement so the parent layout no longer uses its size settings
      // for the intermission segment.
      GetComponent<LayoutElement>().enabled = false;
      LayoutIntermission.SetActiveWithCheck(true);

      // Text is filled only when an intermission duration exists. For a 1 h 30 min pause the
      // localized string receives TotalMinutes = 90.
      if (timelinePlaceable.Intermission != null) {
        LsMinutes.FillLocalizedStringOnce(s => {
          IntermissionDurationText.text = s;
        }, timelinePlaceable.Intermission.Value.TotalMinutes);
      }
    }

    /// <summary>
    /// Next, Current and Previous fall through unchanged; those states matter only to AnimateState.
    /// </summary>
    public void RefreshByState() {
      switch (State) {
        case DestinationState.General:
          gameObject.SetActiveWithCheck(true);
          if (isMiddle) {
            MiddleDestination();
          }
          break;

        case DestinationState.Omitted:
          gameObject.SetActiveWithCheck(true);
          OmittedDestination();
          break;
        case DestinationState.Hidden:
          gameObject.SetActiveWithCheck(false);
          break;
      }
    }

    /// <summary>
    /// timelinePlaceable must already be set through SetDestination or SetIntermission before the
    /// first frame.
    /// </summary>
    void Update() {
      if (timelinePlaceable.WithAnimation) {
        AnimateState();
      }
    }

    void AnimateState() {
      // phase is the fractional second of real time, which time scale does not affect. At 12.35 s,
      // phase = 0.35, so shortPhase is true (0.3–0.7 holds for 0.4 s of each second) and
      // inverseShortPhase is true (0–0.4).
      float phase = Time.realtimeSinceStartup % 1;
      var shortPhase = phase > 0.3 && phase < 0.7;
      var inverseShortPhase = phase < 0.4;
      var previousLineEffect = false;
      var nextLineEffect = false;
      var stopEffect = false;

      // Next flashes the left lines only when Animate is set. Current lights the stops steadily.
      // Previous flashes the right lines when animating and otherwise keeps them lit. Every other
      // state turns all effects off.
      switch (State) {
        case DestinationState.Next:
          if (timelinePlaceable.Animate) {
            nextLineEffect = shortPhase;
          }
          break;
        case DestinationState.Current:
          stopEffect = true;
          break;
        case DestinationState.Previous:
          if (timelinePlaceable.Animate) {
            previousLineEffect = inverseShortPhase;
          }
          else {
            previousLineEffect = true;
          }
          break;
      }

      SetEffect(LeftLines, nextLineEffect);
      SetEffect(RightLines, previousLineEffect);
      SetEffect(Stops, stopEffect);

      // Intermission parts still get the line effects above but skip the station-visit highlight.
      if (LayoutIntermission.activeSelf) {
        return;
      }

      // Runs every frame while the visit matches, and repeated calls are harmless because
      // Highlight plays only tweens that are not already playing.
      if (stopModel is StationVisitStopModel stationVisitStopModel
          && timelinePlaceable.StationVisitToHighlight != null
          && stationVisitStopModel.StationVisit == timelinePlaceable.StationVisitToHighlight) {
        Highlight();
      }
      else if (isHighlighted) {
        ClearHighlight();
      }
    }

    void Highlight() {
      stationSign.Highlight();

      foreach (var tween in highlightTweens) {
        if (tween.IsPlaying() == false) {
          tween.Play();
        }
      }
      
      isHighlighted = true;
    }

    /// <summary>
    /// Only sequences that are playing are rewound to their start alpha and killed; the list is
    /// emptied either way.
    /// </summary>
    void ClearHighlight() {
      stationSign.ClearHighlight();

      foreach (var sequence in highlightTweens) {
        if (sequence.IsPlaying()) {
          sequence.Rewind();
          sequence.Kill();
        }
      }

      highlightTweens.Clear();
      isHighlighted = false;
    }

    /// <summary>
    /// Inactive images are skipped, so an image's default color is cached only once it is active.
    /// For example, an image shown later is cached at that moment, with whatever color it has then.
    /// </summary>
    void SetEffect(List<Image> lines, bool effectOn) {
      foreach (var line in lines) {
        if (!line.IsActive())
          continue;

        Color defaultColor;
        if (!defaultColors.ContainsKey(line)) {
          defaultColor = line.color;
          defaultColors[line] = defaultColor;
        }
        else {
          defaultColor = defaultColors[line];
        }
        line.color = effectOn ? EffectLineColor : defaultColor;
      }
    }

    /// <summary>
    /// The sequences loop without end and are not auto-killed, so they are killed here when the
    /// part is destroyed.
    /// </summary>
    void OnDestroy() {
      foreach (var tween in highlightTweens) {
        tween.Kill();
      }

      highlightTweens.Clear();
    }
  }

}
