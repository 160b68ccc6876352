/*
 * Picks which clock is shown (play-mode or edit-mode) and slides the clock panel so it sits above
 * the bottom bar, moving it left when a detail panel is open in play mode. Awake subscribes to the
 * event manager and runs the mode handler once, so the first state is set before any event
 * arrives. OnDestroy removes the same subscriptions. SetActiveTimeUI decides which clock is
 * visible and UpdateTimePosition decides where the panel goes. Game mode changes call both,
 * focus-view changes call only the first, and every other subscribed event calls only the second.
 * Each move is a 0.3 second DOTween anchor animation.
 */
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Hud.Detail;
using UnityEngine;
using UnityEngine.Events;
using Utils;

public class TimePanels : MonoBehaviour
{
    [SerializeField]
    private GameObject playModeTimeUI;

    [SerializeField]
    private GameObject editModeTimeUI;

    /// <summary>
    /// Cached in Awake before the subscriptions are made, because UpdateTimePosition animates it
    /// from any handler.
    /// </summary>
    private RectTransform rectTransform;

    /// <summary>The play-mode clock's rectangle, which the overview panel keeps clear of.</summary>
    public RectTransform PlayModeClockRect => playModeTimeUI.transform as RectTransform;

    /// <summary>
    /// Added to the bottom bar height for every target Y, so the clock always keeps this gap above
    /// the bar.
    /// </summary>
    private const int defaultTimeYPosition = 22;
    private const int defaultTimeYPositionEditor = 90;
    private const int defaultTimeEditorXPosition = -560;
    private const int offsetTimeEditorXPosition = -860;

    private void Awake()
    {
        rectTransform = transform as RectTransform;
        // Each subscription here has a matching removal in OnDestroy. Add or remove them in pairs
        // so no handler is left on the manager after this object is gone.
        Ctx.Deps.EventManager.GameModeChanged += OnGameModeChanged;
        Ctx.Deps.EventManager.BoardCleared += UpdateTimePosition;
        Ctx.Deps.EventManager.SettingsChanged += UpdateTimePosition;
        Ctx.Deps.EventManager.InteractionModeChanged += UpdateTimePosition;
        Ctx.Deps.EventManager.InterfaceConfigurationChanged += UpdateTimePosition;
        Ctx.Deps.EventManager.TrainDetailsShown += OnTrainDetailsShown;
        // LevelStarted goes through StartListening/StopListening with an object[] payload instead
        // of a C# event, which is why OnLevelStarted has that signature.
        Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, OnLevelStarted);
        Ctx.Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
        Ctx.Deps.EventManager.BottomBarHeightChanged += UpdateTimePosition;
        Ctx.Deps.EventManager.EditorTimetablePanelSizeChanged += UpdateTimePosition;
        // Sets the active clock and its position at startup, without waiting for the first mode
        // change.
        OnGameModeChanged();
    }

    private void OnDestroy() {
        Ctx.Deps.EventManager.GameModeChanged -= OnGameModeChanged;
        Ctx.Deps.EventManager.BoardCleared -= UpdateTimePosition;
        Ctx.Deps.EventManager.SettingsChanged -= UpdateTimePosition;
        Ctx.Deps.EventManager.InteractionModeChanged -= UpdateTimePosition;
        Ctx.Deps.EventManager.InterfaceConfigurationChanged -= UpdateTimePosition;
        Ctx.Deps.EventManager.TrainDetailsShown -= OnTrainDetailsShown;
        Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, OnLevelStarted);
        Ctx.Deps.EventManager.FocusViewStateChanged -= OnFocusViewStateChanged;
        Ctx.Deps.EventManager.BottomBarHeightChanged -= UpdateTimePosition;
        Ctx.Deps.EventManager.EditorTimetablePanelSizeChanged -= UpdateTimePosition;
    }

    private void OnGameModeChanged()
    {
        SetActiveTimeUI();
        UpdateTimePosition();
    }

    private void OnFocusViewStateChanged(bool focusViewActive)
    {
        SetActiveTimeUI();
    }

    private void SetActiveTimeUI()
    {
        // Hiding the time in focus view takes priority over the game mode and turns both clocks
        // off.
        if (Ctx.Deps.FocusViewController.TimeHiddenInFocusView)
        {
            editModeTimeUI.SetActiveWithCheck(false);
            playModeTimeUI.SetActiveWithCheck(false);
            return;
        }
        
        // Every mode other than Play shows the editor clock.
        if (Ctx.Deps.CurrentMode == GameMode.Play)
        {
            editModeTimeUI.SetActive(false);
            playModeTimeUI.SetActive(true);
        }
        else
        {
            playModeTimeUI.SetActive(false);
            editModeTimeUI.SetActive(true);
        }
    }

    private void OnLevelStarted(object[] arg0)
    {
        UpdateTimePosition();
    }

    private void OnTrainDetailsShown(Game.Train.Train train)
    {
        UpdateTimePosition();
    }

    private void UpdateTimePosition()
    {
        // Construction mode, focus view, editor mode and rush-hour levels all centre the clock
        // horizontally. Only the remaining play-mode case can offset it to the left.
        if (Ctx.Deps.ConstructionController.InConstructionMode || Ctx.Deps.FocusViewController.IsFocusViewActive())
        {
            rectTransform.DOAnchorPos(new Vector2(0, Ctx.Deps.UI.BottomBarController.BottomBarHeight + defaultTimeYPosition), 0.3f).Play();
            return;
        }
        if (Ctx.Deps.CurrentMode == GameMode.Editor)
        {
            rectTransform.DOAnchorPos(new Vector2(0,
                Ctx.Deps.UI.BottomBarController.BottomBarHeight + defaultTimeYPosition), 0.3f).Play();
            return;
        }
        // When CurrentLevel is null the null-conditional gives null, which is not RushHour, so the
        // code falls through to the offset logic.
        if (Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Game.Level.ScoringModel.RushHour)
        {
            rectTransform.DOAnchorPos(new Vector2(0, Ctx.Deps.UI.BottomBarController.BottomBarHeight + defaultTimeYPosition), 0.3f).Play();
            return;
        }
        float uiScale = UiScalingUtils.GetUiScale();
        // The uiScale terms cancel, leaving -550 × UICorrectionFactor. For example, a factor of 1
        // gives -550 whatever the UI scale is.
        float timeXPosition = -550f / uiScale * (uiScale * OurUiScaler.UICorrectionFactor);
        // && binds tighter than ||, so this is (overview panel shown on the detail panel and the
        // interface flag set) or train detail shown. With no active detail panel both halves are
        // false.
        bool detailVisible = (Ctx.Deps.ActiveDetailPanel?.OverviewPanel.IsShownSelf() ?? false) &&
                             Ctx.Deps.InterfaceController.OverviewPanelShown || Ctx.Deps.ActiveDetailPanel?.TrainDetail.IsShownSelf() ==
                             true;
        // Y always tracks the current bottom bar height plus 22, which is why
        // BottomBarHeightChanged also triggers this method.
        rectTransform.DOAnchorPos(
            new Vector2(detailVisible ? timeXPosition : 0,
                Ctx.Deps.UI.BottomBarController.BottomBarHeight + defaultTimeYPosition), 0.3f).Play();
    }
}
