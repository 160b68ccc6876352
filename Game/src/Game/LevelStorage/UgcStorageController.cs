/*
 * Routes user-generated level actions to a Steam or a mod.io connector, picked per call from the
 * level's Storage or the requested ExternalStorage. The controller is a persistent singleton: the
 * first instance survives scene loads, and any later one destroys its own game object. The Steam
 * connector is always created in Awake; the mod.io one exists only when the player setting enables
 * it, and ActivateModIo rebuilds or drops it. Several queries report a missing connector as fetch
 * finished, backend unavailable or a null result. Only the Steam connector is pumped each fixed
 * update.
 */
using System;
using System.Threading.Tasks;
using Game.Context;
using Game.Controller;
using Game.Level;
using UnityEngine;

namespace Game.LevelStorage
{
  /// <summary>
  /// The one-argument constructor leaves ErrorMessage null.
  /// </summary>
  public struct UgcUploadResult
  {
    public readonly bool IsSuccess;
    public readonly string ErrorMessage;

    public UgcUploadResult(bool isSuccess)
    {
      IsSuccess = isSuccess;
      ErrorMessage = null;
    }

    public UgcUploadResult(bool isSuccess, string errorMessage)
    {
      IsSuccess = isSuccess;
      ErrorMessage = errorMessage;
    }
  }

  /// <summary>
  /// A missing connector reports both Enabled and Authenticated as false.
  /// </summary>
  public struct UgcBackendAvailable
  {
    public bool Enabled;
    public bool Authenticated;

    public UgcBackendAvailable(bool enabled, bool authenticated)
    {
      Enabled = enabled;
      Authenticated = authenticated;
    }
  }

  public class UgcStorageController: AbstractController, IUgcStorageController
  {
    /// <summary>
    /// Static, so shared by every instance; the kept instance lives on through DontDestroyOnLoad.
    /// </summary>
    private static IUgcStorageController Instance;
    
    private IUgcConnector<long> modIoUgcConnector;
    private IUgcConnector<ulong> steamUgcConnector;

    private void Awake()
    {
      if (Instance == null)
      {
        Instance = this;
        DontDestroyOnLoad(gameObject);
      }
      else if (Instance != this)
      {
        // The duplicate returns before creating connectors, so only the kept instance owns them.
        Destroy(gameObject);
        return;
      }

      steamUgcConnector = new SteamUgcConnector();
      steamUgcConnector.Init();
      steamUgcConnector.OnEnable();
      
      ActivateModIo();
    }
    
    
    /// <summary>
    /// Can be called again after the setting changes; when disabled, the old connector is dropped
    /// without further calls on it.
    /// </summary>
    public void ActivateModIo()
    {
      if (PlayerSettings.GetModIoEnabled())
      {
        modIoUgcConnector = new ModIoUgcConnector();
        modIoUgcConnector.Init();
        modIoUgcConnector.OnEnable();
      }
      else
      {
        modIoUgcConnector = null;
      }
    }

    /// <summary>
    /// An absent connector or other storage counts as finished, so a wait on it ends at once.
    /// </summary>
    public bool IsFetchFinished(Level.Storage storage)
    {
      return storage switch
             {
               Level.Storage.Steam => steamUgcConnector?.FetchFinished ?? true,
               Level.Storage.ModIo => modIoUgcConnector?.FetchFinished ?? true,
               _                   => true,
             };
    }
    
    
    /// <summary>
    /// Other storages throw; a known storage whose connector is absent yields a null task instead
    /// of a result.
    /// </summary>
    public Task<UgcUploadResult> Upload(LevelDefinition levelDefinition, ExternalStorage externalStorage)
    {
      return externalStorage switch
             {
               ExternalStorage.SteamWorkshop => steamUgcConnector?.UploadAsync(levelDefinition),
               ExternalStorage.ModIo         => modIoUgcConnector?.UploadAsync(levelDefinition),
               _                       => throw new ArgumentOutOfRangeException(),
             };
    }

    public async Task<UgcBackendAvailable> IsBackendAvailableAsync(ExternalStorage storage)
    {
      switch (storage)
      {
        case ExternalStorage.SteamWorkshop:
          if (steamUgcConnector == null) return new UgcBackendAvailable(false, false);
          return await steamUgcConnector.IsBackendAvailableAsync();
        case ExternalStorage.ModIo:
          if (modIoUgcConnector == null) return new UgcBackendAvailable(false, false);
          return await modIoUgcConnector.IsBackendAvailableAsync();
        default: throw new ArgumentOutOfRangeException();
      }
    }

    public string GetItemDescriptionLong(LevelDefinition levelDefinition)
    {
      return levelDefinition.Storage switch
      {
        Level.Storage.Steam => steamUgcConnector?.GetItemDescriptionLong(levelDefinition),
        Level.Storage.ModIo => modIoUgcConnector?.GetItemDescriptionLong(levelDefinition),
        _ => "",
      };
    }

    /// <summary>
    /// Shared means storage returns an id for the player's own copy of this level in that external
    /// storage.
    /// </summary>
    public async Task<bool> SharedInWorkshop(ExternalStorage externalStorage, LevelDefinition levelDefinition)
    {
      var publishedFileId = await Ctx.Deps.StorageController.GetOwnCustomLevelStorageId(externalStorage, levelDefinition);

      return levelDefinition != null && publishedFileId != null;
    }

    /// <summary>
    /// Runs the async open as a coroutine on this component; a missing connector or other storage
    /// does nothing.
    /// </summary>
    public void OpenInWorkshop(ExternalStorage externalStorage, LevelDefinition levelDefinition)
    {
      StartCoroutine(OpenInWorkshopInternal(externalStorage, levelDefinition).AsIEnumerator());
    }

    private async Task OpenInWorkshopInternal(ExternalStorage externalStorage, LevelDefinition levelDefinition)
    {
      switch (externalStorage)
      {
        case ExternalStorage.SteamWorkshop:
          if (steamUgcConnector == null) return;
          await steamUgcConnector.OpenMapInBrowserAsync(levelDefinition);
          break;
        case ExternalStorage.ModIo:
          if (modIoUgcConnector == null) return;
          await modIoUgcConnector.OpenMapInBrowserAsync(levelDefinition);
          break;
      }
    }

    /// <summary>
    /// Removal is started as a coroutine and not awaited by the caller.
    /// </summary>
    public void RemoveMap(LevelDefinition level)
    {
      switch (level.Storage)
      {
        case Level.Storage.Steam:
          StartCoroutine(steamUgcConnector?.RemoveMapAsync(level).AsIEnumerator());
          break;
        case Level.Storage.ModIo:
          StartCoroutine(modIoUgcConnector?.RemoveMapAsync(level).AsIEnumerator());
          break;
      }
    }

    /// <summary>
    /// Only the Steam connector is updated here, on the fixed timestep.
    /// </summary>
    protected override void FixedUpdate()
    {
      steamUgcConnector?.Update();
    }

    public string[] LevelDirPaths(ExternalStorage externalStorage)
    {
      return externalStorage switch
      {
        ExternalStorage.SteamWorkshop => steamUgcConnector?.LevelDirPaths(),
        ExternalStorage.ModIo => modIoUgcConnector?.LevelDirPaths(),
      };
    }

    /// <summary>
    /// Any other storage throws ArgumentOutOfRangeException carrying the argument's name and value.
    /// </summary>
    public string LevelDirPath(ExternalStorage externalStorage, string ugcId)
    {
      return externalStorage switch
      {
        ExternalStorage.SteamWorkshop => steamUgcConnector?.LevelDirPath(ugcId),
        ExternalStorage.ModIo => modIoUgcConnector?.LevelDirPath(ugcId),
        _ => throw new ArgumentOutOfRangeException(nameof(externalStorage), externalStorage, null)
      };
    }
    
    /// <summary>
    /// Levels from other storages return false without any request.
    /// </summary>
    public async Task<bool> VoteAsync(LevelDefinition levelDefinition, bool vote)
    {
      return levelDefinition.Storage switch
             {
               Level.Storage.Steam => await steamUgcConnector.VoteAsync(levelDefinition, vote),
               Level.Storage.ModIo => await modIoUgcConnector.VoteAsync(levelDefinition, vote),
               _                   => false,
             };
    }

    /// <summary>
    /// Levels from other storages report UserVote.None.
    /// </summary>
    public async Task<UserVote> GetUserVoteAsync(LevelDefinition levelDefinition)
    {
      return levelDefinition.Storage switch
             {
               Level.Storage.Steam => await steamUgcConnector.GetUserVote(levelDefinition),
               Level.Storage.ModIo => await modIoUgcConnector.GetUserVote(levelDefinition),
               _                   => UserVote.None, 
             };
    }
  }
}
