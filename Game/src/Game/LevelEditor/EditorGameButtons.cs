/*
 * Handles the editor's left-side panel buttons and its play and edit buttons. It listens for
 * game-mode changes from Awake until OnDestroy and is enabled only in editor mode; panel actions
 * are ignored while disabled. Each panel button toggles: it notes whether its panel was shown,
 * closes all panels through an event, and reopens the panel only if it was closed. Play saves the
 * level first, then starts a game on the same level without reloading the scene, with start
 * settings chosen by the scoring model.
 */
using System;
using System.Collections;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.Elements;
using Game.Hud.MainMenu;
using Game.Level;
using static Game.Level.MapStartSettings;
using Game.LevelEditor.RushHour;
using Game.Railroad;
using Game.Schedule;
using static Game.Schedule.TrainBuilder;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.LevelEditor
{
  [Obsolete("In progress of being replaced by new UI")]
  public class EditorGameButtons: MonoBehaviour
  {
    [SerializeField] private MapStartSettingsPanel mapStartSettingsPanel = null!;

    [Header("Edit Mode - Left panels")]
    [SerializeField] private GameObject editModeLeftPanels = null!;
    
    [Space] [SerializeField] private SettingsPanel settingsPanel = null!;
    [SerializeField] private WaveOnsetPhasesPanel waveOnsetPhasesPanel = null!;
    [SerializeField] private ShareLevelPanel shareLevelPanel = null!;
    public ShareLevelPanel SharePanel => shareLevelPanel;
    
    private ILevelController levelController;
    
    private bool isEnabled;

    private void Awake()
    {
      levelController = Ctx.Deps.LevelController;
      
      Ctx.Deps.EventManager.GameModeChanged += OnGameModeChanged;
      
      // Called once directly so the state matches the mode already active when the component
      // wakes.
      OnGameModeChanged();
    }

    private void OnDestroy()
    {
      Ctx.Deps.EventManager.GameModeChanged -= OnGameModeChanged;
    }

    private void OnGameModeChanged()
    {
      if (Ctx.Deps.CurrentMode == GameMode.Editor)
      {
        isEnabled = true;
        
        editModeLeftPanels.SetActiveWithCheck(true);
      }
      else
      {
        // Runs before isEnabled is cleared, because DeactivateAll does nothing once it is false.
        DeactivateAll();
        isEnabled = false;

        editModeLeftPanels.SetActiveWithCheck(false);
      }
    }

    /// <summary>
    /// Returns whether the settings or share panel was shown before closing; the wave onset panel
    /// is not counted. Closing goes through the close-all event and resets the game controller to
    /// routing mode.
    /// </summary>
    public bool DeactivateAll()
    {
      if (!isEnabled)
      {
        return false;
      }

      var active = settingsPanel.IsShown() || shareLevelPanel.IsShown();

      Ctx.Deps.EventManager.TriggerCloseAllPanelsAction();
      Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;

      return active;
    }

    public void CloseAll()
    {
      if (!isEnabled)
      {
        return;
      }
      
      StartCoroutine(CloseAllPanelsLate());
    }
    
    /// <summary>
    /// CloseAll defers here so panels close only after the current frame has finished rendering.
    /// </summary>
    private IEnumerator CloseAllPanelsLate()
    {
      if (!enabled)
      {
        yield return null;
      }

      yield return new WaitForEndOfFrame();

      DeactivateAll();
      yield return null;
    }

    public void SettingsClicked()
    {
      if (!isEnabled)
      {
        return;
      }

      var wasActive = settingsPanel.IsShown();

      DeactivateAll();

      if (wasActive) return;
      settingsPanel.Show();
    }

    public void ShareClicked()
    {
      if (!isEnabled)
      {
        return;
      }
      
      var wasActive = shareLevelPanel.IsShown();

      DeactivateAll();

      if (wasActive) return;
      shareLevelPanel.Show();
    }
    
    public void ModeConfigurationClicked()
    {
      if (!isEnabled)
      {
        return;
      }
      
      bool active = waveOnsetPhasesPanel.IsShown();

      DeactivateAll();

      if (active) return;
      waveOnsetPhasesPanel.Show();
    }

    /// <summary>
    /// Shows the start-settings preview on hover only when a level is loaded and the panel is
    /// relevant to its definition. The settings and share panels are hidden first unless the
    /// preview is already shown.
    /// </summary>
    public void PlayMouseEntered()
    {
      if (levelController.CurrentLevel == null)
      {
        return;
      }

      var levelDefinition = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
      if (!mapStartSettingsPanel.IsRelevant(levelDefinition))
      {
        return;
      }

      if (!mapStartSettingsPanel.IsShown())
      {
        settingsPanel.Hide();
        shareLevelPanel.Hide();
      }

      mapStartSettingsPanel.OnPlayMouseEntered();
    }

    public void PlayMouseExited()
    {
      mapStartSettingsPanel.OnPlayMouseExited();
    }

    public void PlayClicked()
    {
      StartCoroutine(Play());
    }

    /// <summary>
    /// Switches to routing mode before the scene controller reloads the current level into the
    /// editor.
    /// </summary>
    public void EditClicked()
    {
      if (Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Routing)
      {
        Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
      }
      Ctx.Deps.SceneController.EditLevel(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition);
    }

    /// <summary>
    /// Play stops if no level is loaded once the save finishes. RushHour passes the seed typed in
    /// the start-settings panel, if any. Other models start one minute before the editor's current
    /// time, so editor time 08:30 starts play at 08:29.
    /// </summary>
    private IEnumerator Play()
    {
      if (Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Routing)
      {
        Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
      }
      yield return Ctx.Deps.EditorController.Save(asNew:false);

      if (levelController.CurrentLevel == null)
      {
        yield break;
      }

      var mapSettingsBuilder = new MapSettingsBuilder().SkipTime().FromEditor();
      
      if (levelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
      {
        if (!string.IsNullOrEmpty(mapStartSettingsPanel.RandomGeneratorSeed.text))
          mapSettingsBuilder = mapSettingsBuilder.RandomGeneratorSeed(mapStartSettingsPanel.RandomGeneratorSeed.text);
      }
      else
      {
        mapSettingsBuilder = mapSettingsBuilder.InitialTime(Ctx.Deps.GameControllers.TimeController.CurrentTime.Subtract(TimeSpan.FromMinutes(1)));
      }

      SceneController.Get().StartNewGameWithoutReloadingScene(levelController.CurrentLevel.LevelDefinition, mapSettingsBuilder.Build(), true);
    }
  }
}
