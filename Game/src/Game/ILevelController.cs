/*
 * Contract for setting up and clearing the current level. The setup steps (empty grid, level
 * editing, new game, restart, init, building offices and circuits, allowing signals) return
 * IEnumerator, so they can run as coroutines across frames. The level, start settings and flags
 * are exposed as properties.
 */
using System.Collections;
using Game.Level;

namespace Game
{
  public interface ILevelController
  {
    Level.Level CurrentLevel { get; }
    IMapSettings StartSettings { get; set; }
    bool NewGameStarted { get; set;  }
    bool SavingPossible { get; }

    /// <summary>
    /// rows and columns give the size of the empty grid.
    /// </summary>
    IEnumerator InitEmptyLevel(int rows, int columns);

    IEnumerator LoadLevelToEdit(LevelDefinition levelDefinition, IMapSettings startSettings);

    IEnumerator StartNewGame(LevelDefinition levelDefinition, IMapSettings startSettings);

    IEnumerator RestartGame();

    /// <summary>
    /// Receives an overriding LevelDefinition, a level string and start settings together in a
    /// single call.
    /// </summary>
    IEnumerator Init(LevelDefinition overridingLevelDefinition, string levelString, IMapSettings startSettings);

    IEnumerator BuildConductorOffices();
    IEnumerator BuildPerpetualCircuits();
    void ClearCurrentLevel();
    IEnumerator AllowSignalsConstruction();
    /// <summary>
    /// Takes every delay-related option at once, so enabling delays at runtime is one call instead
    /// of several setters.
    /// </summary>
    void EnableExpectDelaysRuntime(Maintenance.DisruptionFrequency disruptionFrequency, DegradationSpeed degradationSpeed, ArrivalJitterAmount arrivalJitterAmount, Maintenance.RandomIncidentTypes enabledIncidents, bool constructionTimeEnabled, StartingDegradation startingDegradation);
    void SeedStartingDegradationOnEnable(StartingDegradation startingDegradation, int seed);
    void ProvisionTimetableServiceLocos();
  }
}
