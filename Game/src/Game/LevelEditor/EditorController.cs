/*
 * Drives the level editor as a Unity component. Its coroutines load a level for editing or start
 * an empty grid, clear the board, and save the level after rebuilding the data derived from it. A
 * save walls the board and drops trains without platforms. It then writes contract-leg and station
 * counts into the level definition, rebuilds station topology in the way the scoring model
 * selects, and hands the level to storage, waiting up to 30 seconds. SavingInProgress stays true
 * for the whole save so the topology progress view can poll it. Timetables can also be exported,
 * and imported as text references that must all resolve before current trains and contracts are
 * replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Castle.Core.Internal;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.InGame.InfoPanel;
using Game.Level;
using Game.LevelEditor.RushHour;
using Game.Railroad;
using static Game.Schedule.TrainBuilder;
using Game.Time;
using Game.Train;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.LevelEditor
{
  public class EditorController: AbstractController
  {
    [SerializeField] private WaveOnsetConfigController waveOnsetConfigController = null!;

    [SerializeField] private EditorGameButtons editorGameButtons = null!;

    [Space] [SerializeField] private GameObject editorBottomPanels = null!;

    [Space] [SerializeField] private TimeSlider timeSlider = null!;

    [SerializeField] private SavedIndicator savedIndicator = null!;
    
    [SerializeField] private TopologySearchProgress topologySearchProgress = null!;

    public WaveOnsetConfigController WaveOnsetConfigController => waveOnsetConfigController;
    public EditorGameButtons EditorGameButtons => editorGameButtons;
    
    [SerializeField]
    private CachedLocalizedString lsSaveFailed = null!;
    
    /// <summary>
    /// Not cached: each read follows whichever level the level controller currently holds.
    /// </summary>
    private LevelDefinition levelDefinition => Deps.LevelController.CurrentLevel.LevelDefinition;

    /// <summary>
    /// False while EditLevel is loading; set true once the board has been activated.
    /// </summary>
    public bool Loaded { get; private set; }

    public bool SavingInProgress { get; private set; }

    public static bool IsEditorActive()
    {
      return Ctx.Deps.CurrentMode == GameMode.Editor;
    }

    public IEnumerator Clear()
    {
      EditorGameButtons.DeactivateAll();
      yield return Deps.GameController.ClearBoard();
    }

    /// <summary>
    /// With a definition, loads it for editing, shows the bottom panels and restores the time
    /// slider from PlayerPrefs keys suffixed with the level's Uuid; both keys must exist or the
    /// slider is left alone. With null, hides the grid and bottom panels, which is the path NewMap
    /// takes. In both cases the board is activated, the camera is reset, the settings panel is
    /// toggled and the editor-started event fires with the given definition, even when it is null.
    /// </summary>
    public IEnumerator EditLevel(LevelDefinition levelDefinition, IMapSettings startSettings = null)
    {
      Loaded = false;
      Deps.GameControllers.TimeController.SetCyclePeriod(TimeSpan.FromHours(1.0));

      if (levelDefinition != null)
      {
        yield return Deps.LevelController.LoadLevelToEdit(levelDefinition, startSettings);

        editorBottomPanels.SetActive(true);

        var currentHourKey = "currentHour_" + levelDefinition.Uuid;
        var currentMinutesKey = "currentMinutes_" + levelDefinition.Uuid;
        if (PlayerPrefs.HasKey(currentHourKey) && PlayerPrefs.HasKey(currentMinutesKey))
        {
          timeSlider.SetCurrentTime(PlayerPrefs.GetInt(currentHourKey), PlayerPrefs.GetInt(currentMinutesKey));
        }
      }
      else
      {
        Deps.GameGrid.gameObject.SetActive(false);
        editorBottomPanels.SetActive(false);
      }

      Deps.GameBoard.ActivateAll();

      // Guards the null-definition branch, where NewMap has already cleared the current level.
      if (Deps.LevelController.CurrentLevel != null)
        Deps.LevelController.CurrentLevel.LevelDefinition.GameVersion = Application.version;

      Loaded = true;

      Deps.CameraController.ResetCamera();

      // SettingsClicked toggles, so if the settings panel was already shown this call closes it.
      EditorGameButtons.SettingsClicked();

      Deps.EventManager.TriggerEditorStarted(levelDefinition);
    }

    public IEnumerator StartEmptyLevel(int rows, int columns)
    {
      yield return Deps.LevelController.InitEmptyLevel(rows, columns);
      Deps.GameGrid.gameObject.SetActive(true);
      editorBottomPanels.SetActive(true);

      Deps.CameraController.ResetCamera();
      // Frames the camera on the full grid background first, then zooms by -500 from that framing.
      var bound = RectTransformUtility.CalculateRelativeRectTransformBounds(Deps.GameGrid.GridBackgroundFull.rectTransform);
      Deps.CameraController.BoardCamera.MoveToBound(bound, true);
      Deps.CameraController.BoardCamera.AdjustZoom(-500);

      Ctx.Deps.EventManager.TriggerStartingResearchStateChanged();
    }

    /// <summary>
    /// Starts the save coroutine and returns at once; completion is reported only through onFinish.
    /// </summary>
    public void SaveAndWait(bool asNew, Action onFinish = null)
    {
      StartCoroutine(Save(asNew, onFinish));
    }

    public IEnumerator Save(bool asNew, Action onFinish = null)
    {
      SavingInProgress = true;
      // The progress view gets a delegate rather than a value so it can keep polling until the
      // flag is cleared at the end of this coroutine.
      topologySearchProgress.Init(() => this.SavingInProgress);

      yield return Deps.GameBoard.CreateBoundaryWall();

      Deps.Timetable.RemovePlatformlessTrains();

      // Counts legs across all contracts, not contracts: two contracts with 3 and 2 legs store 5.
      var trains = 0;
      foreach (var contract in Deps.ContractController.Contracts)
      {
        trains += contract.Legs.Count;
      }

      levelDefinition.Trains = trains;
      // Only stations with at least one track are counted.
      levelDefinition.Stations = Deps.StationRepository.GetStations().Count(station => !station.Tracks.IsNullOrEmpty());

      // Score builds a fresh interlocking and derives topology from it, and fixes TotalTime from
      // the timetable. RushHour clears TotalTime, builds topology from the grid and converts
      // trains to a wave schedule. Economy only builds grid topology and leaves TotalTime
      // unchanged. Any other model skips topology work.
      switch (levelDefinition.ScoringModel)
      {
        case ScoringModel.Score:
          levelDefinition.TotalTime = Deps.Timetable.Duration();
          yield return new InterlockingBuilder().Build().AsIEnumerator();
          yield return Ctx.Deps.TopologyRepository.ConstructStationsTopologyFromInterlocking();
          break;
        case ScoringModel.RushHour:
          levelDefinition.TotalTime = null;
          yield return Ctx.Deps.TopologyRepository.ConstructStationsTopologyFromGrid();
          Deps.Timetable.ConvertTrainsToWavesSchedule();
          break;
        case ScoringModel.Economy:
          yield return Ctx.Deps.TopologyRepository.ConstructStationsTopologyFromGrid();
          break;
      }
      
      var level = Deps.LevelController.CurrentLevel;
      // A new Uuid also means the PlayerPrefs time keys that EditLevel reads no longer match this
      // level.
      if (asNew)
      {
        level.LevelDefinition.Uuid = Guid.NewGuid().ToString();
      }
      
      yield return null;

      level.LevelDefinition.StoredAsSavedMap = true;
      // Throughput rewards are reset to not granted before the level is written.
      Deps.ResearchController.ThroughputRewards.ForEach(throughputReward => throughputReward.Granted = false);
      level.SavedMap = new SavedGame(null);
      var saveTask = Deps.StorageController.SaveLevel(level);
      // Waits at most 30 seconds; a task still running after that is not IsCompletedSuccessfully,
      // so it takes the failure branch.
      yield return new WaitUntilWithTimeout(() => saveTask.IsCompleted, timeout:30f);

      if (saveTask.IsCompletedSuccessfully)
      {
        // The screenshot is taken only on success and only when a callback was given, since
        // CaptureScreenshot also invokes it.
        if (onFinish != null)
          CaptureScreenshot(onFinish);
        savedIndicator.Show();
      }
      else
      {
        Debug.LogError(saveTask.Exception);
        
        Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(
          title: null,
          text: lsSaveFailed.GetLocalizedString(),
          onClickCallback: null,
          panelLocation: InfoPanelModel.PanelLocation.Preferred
        );
      }
      
      // The saved event and the flag reset run on both success and failure.
      Deps.EventManager.TriggerLevelSaved();
      
      SavingInProgress = false;
    }

    private void CaptureScreenshot(Action onFinish)
    {
      // Half-ratio capture under the file name that storage derives from the level definition.
      Deps.ScreenshotController.CaptureScreenshot(Deps.StorageController.ScreenshotFileName(levelDefinition), ratio: 0.5f);
      onFinish?.Invoke();
    }


    /// <summary>
    /// The current level is cleared first so EditLevel(null) takes its empty branch. EditLevel runs
    /// as its own coroutine, so NewMap finishes before it does.
    /// </summary>
    public IEnumerator NewMap()
    {
      Deps.LevelController.ClearCurrentLevel();

      yield return Clear();

      StartCoroutine(EditLevel(null));
    }

    public async Task ExportTimetable()
    {
      await Deps.StorageController.SaveTimetable(
        Deps.LevelController.CurrentLevel.LevelDefinition,
        Deps.ContractController.Contracts,
        Deps.StationRepository.GetStations()
      );
    }

    public async Task ExportStations()
    {
      await Deps.StorageController.SaveStations(
        Deps.LevelController.CurrentLevel.LevelDefinition,
        Deps.StationRepository.GetStations()
      );
    }

    public bool HasExportedTimetable()
    {
      if (Deps.LevelController.CurrentLevel == null)
      {
        return false;
      }

      return Deps.StorageController.HasSavedTimetable(Deps.LevelController.CurrentLevel.LevelDefinition);
    }

    /// <summary>
    /// If any reference fails its check, returns those errors and leaves current data untouched.
    /// Otherwise it clears the timetable, trains and contracts, resolves every train, and returns
    /// whatever the contract migration reports.
    /// </summary>
    public async Task<List<TextRefTrain.InvalidReference>> ImportTimetable()
    {
      var textRefTrains = await Deps.StorageController.LoadTimetable(Deps.LevelController.CurrentLevel.LevelDefinition);
      var errors = textRefTrains.SelectMany(t => t.CheckRefs()).ToList();
      if (errors.Count > 0)
      {
        return errors;
      }

      Deps.Timetable.Clear();
      Deps.TrainRepository.Clear();
      Deps.ContractController.Clear();

      var trains = textRefTrains.Select(textRefTrain => textRefTrain.ResolveRefs()).ToList();

      return Deps.ContractController.MigrateTrainsToEditorContracts(trains);
    }

    public void OpenTimetableExportDestination()
    {
      Deps.StorageController.OpenSavedMapDestination(Deps.LevelController.CurrentLevel.LevelDefinition);
    }
  }
}
