/*
 * Runs the end-of-level results modal for timetable levels. Awake hides every element, subscribes
 * to settings and secondary-input events, and builds two reusable sequences: the screen-hide
 * sequence and the penalizations foldout show sequence. Show fills in the score texts and picks
 * which buttons appear. It then computes star thresholds, reports a star stat, and plays a timed
 * DOTween sequence whose later steps wait for the star bar animation. Hide completes any running
 * show, folds the penalizations panel if it is open, then plays the hide sequence, whose last
 * callback calls the base Hide.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UIElements;
using TMPro;
using UnityEngine.Localization;
using Game.Achievements;
using Game.Context;
using Game.Hud.Modals;
using Game.Hud.MainMenu;
using static Game.Level.StorageController;
using Utils;

namespace Game.Score
{
  public class VictoryScreenTimetable : AbstractModal
  {
    [SerializeField] private RectTransform titleRect;
    [SerializeField] private TextMeshProUGUI title;

    [Header("Score")]
    [SerializeField] private CanvasGroup scoreGroup;
    [SerializeField] private RectTransform scoreRect;
    [SerializeField] private TextMeshProUGUI precisionScore;
    [SerializeField] private TextMeshProUGUI precisionScoreMax;
    [SerializeField] private TextMeshProUGUI percentageScore;

    [Space]
    [SerializeField] private CanvasGroup starScoreGroup;
    [SerializeField] private RectTransform starRewardBarRect;
    [SerializeField] private StarRewardBar starRewardBar;

    [Header("Penalizations")]
    [SerializeField] private CanvasGroup penalizationGroup;
    [SerializeField] private RectTransform penalizationRect;
    [SerializeField] private TextMeshProUGUI penalizationCount;
    [SerializeField] private TextMeshProUGUI penalizationListCount;

    [Space]
    [SerializeField] private RectTransform penalizationsSidePanelRect;
    [SerializeField] private RectTransform penalizationsContentRect;
    [SerializeField] private CanvasGroup penalizationsGroup;
    [SerializeField] private ToggleButton penalizationsPanelToggle;
    [SerializeField] private TextMeshProUGUI penalizationsSidePanelIcon;
    [SerializeField] private PenalizationList penalizationList;

    [Header("Buttons")]
    [SerializeField] private CanvasGroup buttonsGroup;
    [SerializeField] private RectTransform buttonsRect;
    [SerializeField] private GameObject mainMenuButton;
    [SerializeField] private GameObject editorButton;
    [SerializeField] private GameObject continueTutorialButton;
    [SerializeField] private GameObject restartButton;

    [Header("Voting")]
    [SerializeField] private CanvasGroup mapVotingGroup;
    [SerializeField] private RectTransform mapVotingRect;
    [SerializeField] private GameObject votingPanel;
    [SerializeField] private MapVoting mapVoting;

    [Header("Localizations")]
    [SerializeField] private CachedLocalizedString lsPrecisionScore;

    private readonly float effectTime = 0.5f;
    private readonly float buttonsOffscreenPos = -250f;
    private readonly float buttonsOnscreenPos = -50f;
    private readonly float titleOffscreenPos = 100f;
    private readonly float titleOnscreenPos = -100f;
    private readonly float votingOffscreenPos = 170f;
    private readonly float votingOnscreenPos = 15f;

    private const string chevronLeftIcon = "\uF053";
    private const string chevronRightIcon = "\uF054";

    private Sequence showScreenSequence;
    private Sequence hideScreenSequence;
    private Sequence showPenalizationsContentSequence;
    private Sequence hidePenalizationsContentSequence;
    /// <summary>
    /// Two thirds of the content width, so a 1200-unit-wide content gives 1200 - 400 = 800, used
    /// both as the foldout width and as its open X position.
    /// </summary>
    private float foldoutWidth => ((RectTransform)Content.transform).rect.width - ((RectTransform)Content.transform).rect.width / 3;

    protected override void Awake()
    {
      base.Awake();

      // Resizes the foldout whenever settings change; OnDestroy removes this handler and the input
      // handler below.
      Ctx.Deps.EventManager.SettingsChanged += SetFoldoutPanelSize;

      Ctx.Deps.InputActions.GameControls.SecondaryAction.performed += OnSecondaryAction;

      // The alphas, positions and scales set here are the starting values that the show sequence
      // animates from.
      title.alpha = 0f;
      titleRect.anchoredPosition = new Vector2(0f, titleOffscreenPos);

      scoreGroup.alpha = 0f;
      scoreRect.localScale = new Vector3(0.1f, 0.1f, 1f);

      starScoreGroup.alpha = 0f;
      starRewardBarRect.localScale = new Vector3(0.1f, 0.1f, 1f);

      penalizationGroup.alpha = 0f;
      penalizationRect.localScale = new Vector3(0.1f, 0.1f, 1f);

      buttonsGroup.alpha = 0f;
      buttonsRect.anchoredPosition = new Vector2(0f, buttonsOffscreenPos);

      mapVotingGroup.alpha = 0f;
      mapVotingRect.anchoredPosition = new Vector2(mapVotingRect.anchoredPosition.x, votingOffscreenPos);

      SetFoldoutPanelSize();
      penalizationsGroup.alpha = 0f;
      // An X of -110 keeps the side panel tab offscreen, the same value the hide sequence returns
      // it to.
      penalizationsSidePanelRect.anchoredPosition = new Vector2(-110f, 0f);
      penalizationsSidePanelIcon.text = chevronRightIcon;
      penalizationsPanelToggle.SetIsOnWithoutNotify(false);
      // Built once with auto-kill off so TogglePenalizationsPanel can restart it; SetLink kills it
      // with the GameObject, and OnKill clears the field. The prepended callback turns on
      // interaction and flips the chevron before the fade and slide run together.
      showPenalizationsContentSequence = DOTween.Sequence()
        .PrependCallback(() =>
        {
          penalizationsSidePanelIcon.text = chevronLeftIcon;
          penalizationsGroup.interactable = true;
          penalizationsGroup.blocksRaycasts = true;
        })
        .Join(penalizationsGroup.DOFade(1f, 0.5f))
        .Join(penalizationsContentRect.DOAnchorPosX(foldoutWidth, 0.5f))
        .SetAutoKill(false)
        .SetLink(gameObject)
        .OnKill(() => showPenalizationsContentSequence = null);

      // Staggered fade-out: the title starts at 0s and the side panel at 2s, so the tweens end
      // near 2.5s. AppendCallback then runs after the last tween, resetting the detail panel and
      // calling the base Hide.
      hideScreenSequence = DOTween.Sequence()
        .Insert(0f, title.DOFade(0f, effectTime))
        .Insert(0f, titleRect.DOAnchorPosY(titleOffscreenPos, effectTime))
        .Insert(0.5f, scoreGroup.DOFade(0f, effectTime))
        .Insert(0.8f, starScoreGroup.DOFade(0f, effectTime))
        .Insert(1.2f, penalizationGroup.DOFade(0f, effectTime))
        .Insert(1.5f, buttonsGroup.DOFade(0f, effectTime))
        .Insert(1.5f, buttonsRect.DOAnchorPosY(buttonsOffscreenPos, effectTime))
        .Insert(1.8f, mapVotingGroup.DOFade(0f, effectTime))
        .Insert(1.8f, mapVotingRect.DOAnchorPosY(votingOffscreenPos, effectTime))
        .Insert(2f, penalizationsSidePanelRect.DOAnchorPosX(-110f, effectTime))
        .AppendCallback(() =>
        {
          Ctx.Deps.ActiveDetailPanel.DefaultDisplayOfUselessDetails();
          base.Hide();
        })
        .SetAutoKill(false)
        .SetLink(gameObject)
        .OnKill(() => hideScreenSequence = null);
    }

    /// <summary>
    /// Builds a fresh foldout-closing sequence on each call and stores it in the field that both
    /// callers restart right after.
    /// </summary>
    private void CreateHideSequence()
    {
      hidePenalizationsContentSequence = DOTween.Sequence()
          .PrependCallback(() =>
          {
            penalizationsSidePanelIcon.text = chevronRightIcon;
            // The toggle is set without notify so closing the panel does not raise the toggle
            // event again.
            penalizationsPanelToggle.SetIsOnWithoutNotify(false);
            penalizationsGroup.interactable = false;
            penalizationsGroup.blocksRaycasts = false;
            // Moves input navigation back to FirstSelected, because the panel's own controls
            // become non-interactive here.
            Ctx.Deps.InputController.SetNavigationIfActive(FirstSelected.gameObject);
          })
          .Join(penalizationsGroup.DOFade(0f, 0.5f))
          .Join(penalizationsContentRect.DOAnchorPosX(100f, 0.5f))
          .SetAutoKill(false)
          .SetLink(gameObject)
          .OnKill(() => hidePenalizationsContentSequence = null);
    }

    /// <summary>
    /// The entry list must not be null, since its Count is read directly. The list is handed to the
    /// penalization list as is.
    /// </summary>
    public void Show(int precision, int perfectScore, List<PenalizationLogEntry> penalizationLogEntries)
    {
      percentageScore.text = StringUtils.PercentCeiling100(precision, perfectScore);
      precisionScore.text = string.Format("{0:D}", precision);
      precisionScoreMax.text = string.Format("{0:D}", perfectScore);
      // Both penalization counters show the same number of entries.
      penalizationCount.text = penalizationListCount.text = penalizationLogEntries.Count.ToString();
      penalizationList.PenalizationLogEntries = penalizationLogEntries;

      editorButton.SetActive(Ctx.Deps.LevelController.StartSettings.FromEditor);
      // The main menu and continue-tutorial buttons are exclusive: an empty or null PreviousSave
      // shows main menu, otherwise continue tutorial.
      mainMenuButton.SetActive(string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave));
      continueTutorialButton.SetActive(!string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave));

      votingPanel.SetActive(true);
      // The voting panel is shown again on every Show; the callback passed to SetupMapForVoting
      // hides it when MapVoting invokes it.
      mapVoting.SetupMapForVoting(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, () => votingPanel.SetActive(false));

      Ctx.Deps.ActiveDetailPanel.HideUselessDetails();
      // Runs after the button visibility above is set, because it chooses among the active
      // buttons.
      SetFirstSelected();
      base.Show();
      Ctx.Deps.InputActions.GameControls.SecondaryAction.Enable();

      // Thresholds are rounded up from 70% and 90% of the perfect score. For perfectScore 33: 23.1
      // becomes 24 and 29.7 becomes 30. The third star needs precision equal to or above the
      // perfect score.
      int star1Threshold = Mathf.CeilToInt(perfectScore / 100f * 70f);
      int star2Threshold = Mathf.CeilToInt(perfectScore / 100f * 90f);
      bool star1Earned = precision >= star1Threshold;
      bool star2Earned = precision >= star2Threshold;
      bool star3Earned = precision >= perfectScore;
      // Total star animation length: the bar fill duration plus two single-star durations for each
      // earned star. With a 1.5s bar, 0.3s per star and two stars, that is 1.5 + 0.6 + 0.6 = 2.7s.
      float starAnimationTime = starRewardBar.BarAnimationDuration(0, precision, perfectScore)
        + (star1Earned ? starRewardBar.SingleStarAnimationDuration * 2f : 0)
        + (star2Earned ? starRewardBar.SingleStarAnimationDuration * 2f : 0)
        + (star3Earned ? starRewardBar.SingleStarAnimationDuration * 2f : 0);

      // Stat "Earn Timetable Stars" (set only the highest value)
      if (star3Earned)
      {
        Ctx.Deps.AchievementController.UpdateStat( // 3 stars earned
          AchievementController.StatIdentifier.StatEarnTimetableStars,
          IntStatVal.Of(3)
        );
      }
      else if (star2Earned)
      {
        Ctx.Deps.AchievementController.UpdateStat( // 2 stars earned
          AchievementController.StatIdentifier.StatEarnTimetableStars,
          IntStatVal.Of(2)
        );
      }
      else if (star1Earned)
      {
        Ctx.Deps.AchievementController.UpdateStat( // 1 star earned
          AchievementController.StatIdentifier.StatEarnTimetableStars,
          IntStatVal.Of(1)
        );
      }

      // Rebuilt on every Show because the delays depend on starAnimationTime. After a 2s lead-in,
      // the title appears and the bar is initialized. The bar grows to 1.2 at 2.3s and fills at
      // 2.5s. Once the star animation ends, it shrinks back, then score, penalizations, buttons
      // and voting follow at +2.8, +3.2, +3.5 and +3.8s.
      showScreenSequence = DOTween.Sequence()
        .Insert(2f, title.DOFade(1f, effectTime))
        .Insert(2f, titleRect.DOAnchorPosY(titleOnscreenPos, effectTime))
        .Insert(2.3f, starScoreGroup.DOFade(1f, effectTime))
        .Insert(2.3f, starRewardBarRect.DOScale(new Vector3(1.2f, 1.2f, 1f), 0.5f).SetEase(Ease.OutBack))
        .InsertCallback(2f, () => starRewardBar.Initialize(0, precision, star1Threshold, star2Threshold, perfectScore, false, lsPrecisionScore))
        .InsertCallback(2.5f, () => starRewardBar.UpdateBar(precision))
        .Insert(starAnimationTime + 2.5f, starRewardBarRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack))
        .Insert(starAnimationTime + 2.8f, scoreGroup.DOFade(1f, effectTime))
        .Insert(starAnimationTime + 2.8f, scoreRect.DOScale(Vector3.one, effectTime / 2f))
        .Insert(starAnimationTime + 3.2f, penalizationGroup.DOFade(1f, effectTime))
        .Insert(starAnimationTime + 3.2f, penalizationRect.DOScale(Vector3.one, effectTime / 2f))
        .Insert(starAnimationTime + 3.2f, penalizationsSidePanelRect.DOAnchorPosX(0f, effectTime).SetEase(Ease.OutBack))
        .Insert(starAnimationTime + 3.5f, buttonsGroup.DOFade(1f, effectTime))
        .Insert(starAnimationTime + 3.5f, buttonsRect.DOAnchorPosY(buttonsOnscreenPos, effectTime))
        .Insert(starAnimationTime + 3.8f, mapVotingGroup.DOFade(1f, effectTime))
        .Insert(starAnimationTime + 3.8f, mapVotingRect.DOAnchorPosY(votingOnscreenPos, effectTime))
        .SetAutoKill(false)
        .SetLink(gameObject)
        .OnKill(() => showScreenSequence = null);
      showScreenSequence.Restart();
    }

    public override void Hide()
    {
      // A repeated Hide while the screen is already hiding does nothing.
      if (hideScreenSequence.IsPlaying()) return;
      // Completing the show jumps every tween to its end value, so the hide fades out from a fully
      // shown screen.
      if (showScreenSequence.IsPlaying()) showScreenSequence.Complete();

      // The foldout closes alongside the screen only when it is open.
      if (penalizationsPanelToggle.IsOn)
      {
        CreateHideSequence();
        hidePenalizationsContentSequence.Restart();
      }

      hideScreenSequence.Restart();
    }

    private void OnDestroy()
    {
      Ctx.Deps.EventManager.SettingsChanged -= SetFoldoutPanelSize;
      Ctx.Deps.InputActions.GameControls.SecondaryAction.performed -= OnSecondaryAction;
    }

    private void SetFirstSelected()
    {
      // Priority is main menu, editor, continue tutorial, restart; if none is active,
      // FirstSelected keeps its previous value.
      if (mainMenuButton.activeSelf) FirstSelected = mainMenuButton.GetComponent<NavigationUI>();
      else if (editorButton.activeSelf) FirstSelected = editorButton.GetComponent<NavigationUI>();
      else if (continueTutorialButton.activeSelf) FirstSelected = continueTutorialButton.GetComponent<NavigationUI>();
      else if (restartButton.activeSelf) FirstSelected = restartButton.GetComponent<NavigationUI>();
    }

    private void SetFoldoutPanelSize()
    {
      penalizationsContentRect.sizeDelta = new Vector2(foldoutWidth, penalizationsContentRect.sizeDelta.y);
      // Keeps the content position matching the toggle state after a resize: foldoutWidth when
      // open, 100 when closed.
      penalizationsContentRect.anchoredPosition = new Vector2(penalizationsPanelToggle.IsOn ? foldoutWidth : 100f, 0f);
    }

    private void OnSecondaryAction(InputAction.CallbackContext callbackContext)
    {
      // Bound to the secondary input action, which Show enables, so that action behaves like the
      // main menu button.
      MainMenuClicked();
    }

    public void MainMenuClicked()
    {
      Ctx.Deps.MenuController.ShowMainMenu();
    }

    public void EditorClicked()
    {
      // Ignores clicks while the hide sequence runs, so one hide starts the scene change only
      // once.
      if (hideScreenSequence.IsPlaying()) return;

      Hide();
      // The null-conditional passes a null level definition to EditLevel when there is no current
      // level.
      SceneController.Get().EditLevel(Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition, null);
    }

    public void ContinueTutorialClicked()
    {
      // Returns early without hiding when there is no previous save to go back to.
      if (string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave)) return;
      if (hideScreenSequence.IsPlaying()) return;

      Hide();

      // Loads the save named by PreviousSave and resumes it through the game controller.
      SaveFile saveFile = Ctx.Deps.StorageController.GetSaveFile(Ctx.Deps.LevelController.StartSettings.PreviousSave);
      Ctx.Deps.GameController.LoadGame(saveFile, null);
    }

    public void RestartClicked()
    {
      // Same reentry guard as the other buttons, so a double click restarts the level only once.
      if (hideScreenSequence.IsPlaying()) return;

      Hide();
      Ctx.Deps.GameController.RestartLevel();
    }

    public void TogglePenalizationsPanel()
    {
      // Needed because Toggle onChange event is raised while game is hidden
      if (Ctx.Deps.MenuController.MainMenuShown)
      {
        // Reverts the toggle without notify, undoing the change while the main menu is shown.
        penalizationsPanelToggle.SetIsOnWithoutNotify(!penalizationsPanelToggle.IsOn);
        return;
      }

      if (penalizationsPanelToggle.IsOn)
      {
        showPenalizationsContentSequence.Restart();
      }
      else
      {
        CreateHideSequence();
        hidePenalizationsContentSequence.Restart();
        // Only the closing path writes this player setting, storing false.
        PlayerSettings.SetVictoryScreenLeaderboardLastShown(false);
      }
    }

    public void TogglePenalizationsPanelFromIcon()
    {
      // Flips the toggle through its notifying setter, unlike the SetIsOnWithoutNotify calls
      // elsewhere in this class.
      penalizationsPanelToggle.IsOn = !penalizationsPanelToggle.IsOn;
    }
  }
}
