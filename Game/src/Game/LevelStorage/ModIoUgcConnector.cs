/*
 * Publishes, lists, rates and opens community levels through mod.io. Init starts a coroutine that
 * initializes mod.io for the Steam user name and then registers a mod-management callback if the
 * user is authenticated; if not, it switches mod.io off in player settings. OnEnable, and each
 * Installed event from that callback, re-fetch the installed mods into a cached array that the
 * directory lookups and page opening read. For votes, removal and opening, a level's Uuid is
 * parsed as the numeric mod id; community levels instead use the id the storage controller keeps
 * from an earlier upload.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Game.Context;
using Game.Level;
using ModIO;
using Steamworks;
using UnityEngine;
using Utils;

namespace Game.LevelStorage
{
	public class ModIoUgcConnector : IUgcConnector<long>
	{
		public bool FetchFinished { get; private set; }

		/// <summary>
		/// Snapshot of installed mods, replaced as a whole by each FetchModIoMaps; it stays empty
		/// until the first fetch completes.
		/// </summary>
		private UserInstalledMod[] modIoItems = Array.Empty<UserInstalledMod>();


		public async Task OpenMapInBrowserAsync(LevelDefinition levelDefinition)
		{
			ModId modId;
			// A community level's own Uuid is not a mod id, so the id saved at upload is used;
			// null means it was never uploaded and nothing is opened.
			if (levelDefinition.Storage == Storage.Community)
			{
				var storageId = await Ctx.Deps.StorageController.GetOwnCustomLevelStorageId(ExternalStorage.ModIo, levelDefinition);
				if (storageId == null)
				{
					return;
				}
				modId = new ModId((long)storageId.Value);
			}
			else
			{
				modId = GetModId(levelDefinition);
			}
			await OpenModIoItem((long)modId);
		}

		public void Update()
		{
		}

		public async Task<bool> VoteAsync(LevelDefinition levelDefinition, bool vote)
		{
			var result = await ModIOUnityAsync.RateMod(GetModId(levelDefinition), vote ? ModRating.Positive : ModRating.Negative);
			// On success the returned value equals vote, so a successful downvote and a failed
			// call both give false.
			return result.Succeeded() ? vote : false;
		}

		public async Task<UserVote> GetUserVote(LevelDefinition levelDefinition)
		{
			var rating = await ModIOUnityAsync.GetCurrentUserRatingFor(GetModId(levelDefinition));
			if (!rating.result.Succeeded())
			{
				return UserVote.None;
			}
			switch (rating.value)
			{
				case ModRating.Negative:
					return UserVote.Down;
				case ModRating.Positive:
					return UserVote.Up;
				default:
					return UserVote.None;
			}
		}

		public void Init()
		{
			// The async init runs as a coroutine on the game controller so it advances with the
			// main loop.
			Ctx.Deps.GameController.StartCoroutine(InitializeModIo().AsIEnumerator());
		}

		public async Task RemoveMapAsync(LevelDefinition level)
		{
			await RemoveModIoMap(level).AsIEnumerator();
		}

		public void OnEnable()
		{
			Ctx.Deps.GameController.StartCoroutine(FetchModIoMaps().AsIEnumerator());
		}

		public string[] LevelDirPaths()
		{
			return modIoItems.Select(mod => mod.directory).ToArray();
		}

		public string LevelDirPath(string ugcId)
		{
			// A non-numeric id yields null rather than a lookup.
			if (!long.TryParse(ugcId, out var modIoId))
			{
				return null;
			}
			return modIoItems.FirstOrDefault(item => item.modProfile.id.id == modIoId).directory;
		}

		private async Task InitializeModIo()
		{
			ModIOUnity.InitializeForUser(SteamClient.Name);
			var user = await ModIOUnityAsync.IsAuthenticated();
			if (!user.Succeeded())
			{
				// Disabling mod.io here makes later FetchModIoMaps calls skip fetching.
				PlayerSettings.SetModIoEnabled(false);	
				return;
			}
			// The callback is only registered after authentication succeeds.
			ModIOUnity.EnableModManagement(ModManagementDelegate);
		}

		private void ModManagementDelegate(ModManagementEventType eventType, ModId modId, ModIO.Result modfileDownloadResult)
		{
			Debug.Log("mod.io: Event of type " + eventType + " (" + modId.id + ") has been invoked");
			// Only Installed events refresh the list; other event types are just logged.
			if (eventType == ModManagementEventType.Installed)
			{
				Ctx.Deps.GameController.StartCoroutine(FetchModIoMaps().AsIEnumerator());
			}
		}

		private async Task FetchModIoMaps()
		{
			// If mod.io is disabled, FetchFinished stays false and no list event is raised.
			FetchFinished = false;
			if (PlayerSettings.GetModIoEnabled())
			{
				await ModIOUnityAsync.FetchUpdates();
				modIoItems = ModIOUnity.GetInstalledModsForUser(out var _, false);
				FetchFinished = true;
				Debug.Log("Mod.io: Downloaded " + modIoItems.Length + " items");
				// modIoItems is replaced before LevelListUpdated fires, so listeners read the new
				// directories.
				Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelListUpdated);
			}
		}

		public string GetItemDescriptionLong(LevelDefinition levelDefinition)
		{
			return "";
		}

		public async Task<UgcBackendAvailable> IsBackendAvailableAsync()
		{
			// Not initialized gives (false, false); initialized but not authenticated gives (true,
			// false).
			if (!ModIOUnity.IsInitialized())
			{
				return new UgcBackendAvailable(false, false);
			}
			var result = await ModIOUnityAsync.IsAuthenticated();
			if (!result.Succeeded())
			{
				return new UgcBackendAvailable(true, false);
			}
			return new UgcBackendAvailable(true, true);
		}

		public async Task<UgcUploadResult> UploadAsync(LevelDefinition levelDefinition)
		{
			var details = new ModfileDetails();

			var previewImg = await Ctx.Deps.StorageController.CreatePreview(levelDefinition);

			// The local copy must succeed before any profile is created or edited; any string but
			// "Success" is returned as the error.
			var error = Ctx.Deps.StorageController.CopyLevelForWorkshopUpload(levelDefinition.Uuid);
			if (error != "Success")
			{
				return new UgcUploadResult(false, error);
			}

			var modProfile = new ModProfileDetails();
			modProfile.summary =
				IUgcConnector<long>.ScoringModelToString(levelDefinition) + " | " + IUgcConnector<long>.DifficultyToString(levelDefinition);
			modProfile.name = levelDefinition.Name;
			var texture2D = ImageUtils.LoadTexture(previewImg);
			modProfile.logo = texture2D;
			// A stored id means an earlier upload: that profile is edited. Otherwise a new profile
			// is created with a fresh token and its id is used.
			var existingSaveId = await Ctx.Deps.StorageController.GetOwnCustomLevelStorageId(ExternalStorage.ModIo, levelDefinition);
			if (existingSaveId == null)
			{
				var profile = await ModIOUnityAsync.CreateModProfile(
					ModIOUnity.GenerateCreationToken(), modProfile);
				details.modId = profile.value;
			}
			else
			{
				details.modId = modProfile.modId = new ModId((long)existingSaveId.Value);
				await ModIOUnityAsync.EditModProfile(modProfile);
			}

			// The uploaded modfile is the level's WorkshopUpload subfolder, the same folder the
			// Steam connector uploads.
			details.directory = Path.Combine(
				Ctx.Deps.StorageController.LevelDirPath(levelDefinition.Storage, levelDefinition.Uuid),
				"WorkshopUpload");

			var uploadResult = await ModIOUnityAsync.UploadModfile(details);
			if (uploadResult.Succeeded())
			{
				// The mod id is stored only after the modfile upload succeeds.
				await Ctx.Deps.StorageController.StoreCustomLevelSteamId(ExternalStorage.ModIo, levelDefinition,
					(ulong)details.modId.Value.id);
				return new UgcUploadResult(true);
			}
			else
			{
				return new UgcUploadResult(false, "Error");
			}
		}

		public async Task RemoveModIoMap(LevelDefinition level)
		{
			await ModIOUnityAsync.UnsubscribeFromMod(GetModId(level));
		}

		private static ModId GetModId(LevelDefinition level)
		{
			// If parsing fails, TryParse leaves id at 0, so a Uuid of "abc" gives ModId(0).
			long.TryParse(level.Uuid, out var id);
			return new ModId(id);
		}

		public async Task OpenModIoItem(long modId)
		{
			// The installed-mod cache is checked first; the mod.io API is queried only when the
			// mod is not installed locally.
			var webpage = modIoItems.Where(mod => (long)mod.modProfile.id == modId).Select(mod => mod.modProfile.profilePageUrl)
				.FirstOrDefault();
			if (webpage == null)
			{
				var response = await ModIOUnityAsync.GetMod(new ModId(modId));
				if (!response.result.Succeeded())
				{
					return;
				}
				webpage = response.value.profilePageUrl;
			}

			if (webpage == null)
			{
				return;
			}
			Ctx.Deps.SocialLinks.OpenModIo(webpage);
		}
	}
}
