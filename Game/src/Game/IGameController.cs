/*
 * Contract for the top-level game session. It covers saving, loading, starting, restarting and
 * quitting levels, and it tracks the game mode, whether state may differ from the last save, and
 * whether a game is loaded. Several operations come both as a plain call and as a variant that
 * returns an IEnumerator or takes Action callbacks run around the work. StartCoroutine and
 * StopCoroutine are exposed so callers can drive those enumerators through this same object.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Game
{
  using Game.Level;
  using Level;

  public interface IGameController
  {
    GameController.GameMode CurrentGameMode { get; set; }
    bool StateMayDifferFromSaved { get; set;  }

    void TrainCrashGameOver(GameController.ECrashType crashType, string train1, string collidedWith = null);

    /// <summary>
    /// By default the save gets an empty name and is not marked as an autosave. The save's result
    /// comes back as a string.
    /// </summary>
    string SaveGame(string saveName = "", bool autoSave = false);

    void ForceAutoSave(string saveName = null);

    void LoadGame(StorageController.SaveFile saveFile, IMapSettings mapStartSettings = null);

    void LoadLastSave();

    void RestartLevel();

    void Quit();

    void StartNewGame(Level.Storage levelStorage, string uuid, MapStartSettings startSettings = null);

    /// <summary>
    /// The three overloads take a name and an after-callback, a name with before- and
    /// after-callbacks, or only an after-callback with no name. Each callback receives a string.
    /// </summary>
    void SaveGameAndWait(string saveName, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false);
    void SaveGameAndWait(string saveName, Action<string> doBeforeSave, Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false);
    void SaveGameAndWait(Action<string> doAfterSave, bool fullscreenIndicator = false, bool autoSave = false);
    void CycleAutoSave();

    IEnumerator LoadGameAndWait(StorageController.SaveFile saveFile, Action<StorageController.SaveFile> doAfterLoad);
    bool Loaded { get; set; }
    bool Saving { get; }

    bool IsLoaded();

    IEnumerator StartNewGameAsync(LevelDefinition levelDefinition, IMapSettings settings);

    void LevelStarted();

    IEnumerator ClearBoard();
    void PauseLevelStarting();
    void ResumeLevelStart();

    IEnumerator StartEmptyPlaceholderLevel(StorageController.SaveFile saveFile);

    /// <summary>
    /// This has the same signature as MonoBehaviour.StartCoroutine, so a MonoBehaviour implementer
    /// satisfies it and the StopCoroutine member below without extra code.
    /// </summary>
    Coroutine StartCoroutine(IEnumerator routine);

    void StopCoroutine(Coroutine routine);

    StorageController.SaveFile LoadedSave { get; }

    /// <summary>
    /// This is read-only to callers, while PauseLevelStarting and ResumeLevelStart are the methods
    /// declared for changing level-start pausing.
    /// </summary>
    bool PauseLevelStart { get; }

    void Interaction();
  }
}
