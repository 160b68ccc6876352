/*
 * Lists, rates, removes and uploads community levels through the Steam Workshop. The connector
 * keeps the current user's subscribed and installed items, rebuilt page by page on OnEnable and
 * whenever a subscribe, install or unsubscribe event arrives for the game's app id. Page results
 * are handled in task continuations, so the LevelListUpdated event is handed to finishInMainThread
 * and raised by the next Update call. A level's Uuid is parsed as a published file id for lookups;
 * uploads go through an Editor that either edits the stored item or creates a new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Game.Context;
using Game.Level;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;
using Utils;

namespace Game.LevelStorage
{
	public class SteamUgcConnector : IUgcConnector<ulong>
	{
		public bool FetchFinished { get; private set; }
		/// <summary>
		/// Filled only by FetchPage and holds installed entries only.
		/// </summary>
		private readonly List<Item> workshopItems = new List<Item>();
		/// <summary>
		/// Holds at most one pending action; a later fetch completion overwrites it before Update
		/// runs.
		/// </summary>
		private System.Action finishInMainThread;

		public void Init()
		{
			SteamUGC.OnItemSubscribed += OnItemSubscribed;
			SteamUGC.OnItemInstalled += OnItemInstalled;
			SteamUGC.OnItemUnsubscribed += OnItemUnsubscribed;
		}

		private void Fetch()
		{
			FetchFinished = false;
			// Clearing before page 1 keeps items from the previous fetch from being added twice.
			workshopItems.Clear();
			FetchPage(1);
		}

		public Item GetItemById(ulong steamId)
		{
			return workshopItems.FirstOrDefault(item => item.Id.Value == steamId);
		}

		public bool IsItemFetched(ulong steamId)
		{
			return workshopItems.Any(item => item.Id.Value == steamId);
		}

		public async Task OpenMapInBrowserAsync(LevelDefinition levelDefinition)
		{
			ulong steamId;
			// Community levels use the file id saved at upload; a null id means nothing is opened.
			if (levelDefinition.Storage == Storage.Community)
			{
				var storageId = await Ctx.Deps.StorageController.GetOwnCustomLevelStorageId(ExternalStorage.SteamWorkshop, levelDefinition);
				if (storageId == null)
				{
					return;
				}
				steamId = storageId.Value;
			}
			else if (!GetItemId(levelDefinition.Uuid, out steamId))
			{
				return;
			}
			Ctx.Deps.SocialLinks.OpenSteamWorkshop(steamId);
		}

		public string GetItemDescriptionLong(LevelDefinition levelDefinition)
		{
			if (!GetItemId(levelDefinition.Uuid, out var fileId))
			{
				return "";
			}
			Item? item = workshopItems.FirstOrDefault(entry => entry.Id.Value == fileId);
			return item.HasValue ? item.Value.Description : string.Empty;
		}

		public async Task RemoveMapAsync(LevelDefinition level)
		{
			if (!ulong.TryParse(level.Uuid, out var steamId))
			{
				return;
			}
			await GetItemById(steamId).Unsubscribe();
		}

		public void OnEnable()
		{
			Fetch();
		}

		public void Update()
		{
			if (finishInMainThread == null)
			{
				return;
			}
			// The field is cleared before invoking, so an action set during the invoke runs on the
			// next Update.
			var action = finishInMainThread;
			finishInMainThread = null;
			action.Invoke();
		}

		public string[] LevelDirPaths()
		{
			return workshopItems.Select(item => item.Directory).ToArray();
		}

		public string LevelDirPath(string ugcId)
		{
			if (!ulong.TryParse(ugcId, out var steamId))
			{
				return null;
			}
			// The fetched-check comes first so an unknown id returns null instead of reading the
			// directory of a default item.
			if (!IsItemFetched(steamId))
			{
				return null;
			}
			return GetItemById(steamId).Directory;
		}

		public async Task<bool> VoteAsync(LevelDefinition levelDefinition, bool vote)
		{
			if (!GetItemId(levelDefinition.Uuid, out var steamId))
			{
				return false;
			}
			var workshopItem = GetItemById(steamId);
			var vr = await workshopItem.Vote(vote);
			// Counts as success only when Steam returns Result.OK; a missing result counts as
			// failure.
			return vr.HasValue && vr.Value == Result.OK;
		}

		public async Task<UserVote> GetUserVote(LevelDefinition levelDefinition)
		{
			if (!GetItemId(levelDefinition.Uuid, out var steamId))
			{
				return UserVote.None;
			}

			var workshopItem = GetItemById(steamId);
			var voteInfo = await workshopItem.GetUserVote();
			// A missing vote record or a skipped vote both map to None.
			if (!voteInfo.HasValue || voteInfo.Value.VoteSkipped)
			{
				return UserVote.None;
			}

			return voteInfo.Value.VotedUp ? UserVote.Up :
				voteInfo.Value.VotedDown ? UserVote.Down :
				UserVote.None;
		}

		private static bool GetItemId(string uuid, out ulong fileId)
		{
			return ulong.TryParse(uuid, out fileId);
		}

		private void FetchPage(int page)
		{
			// Queries the items the current user subscribes to, with long descriptions so
			// GetItemDescriptionLong can read them.
			Query.Items
				.WhereUserSubscribed(SteamClient.SteamId)
				.WithLongDescription()
				.GetPageAsync(page)
				.ContinueWith(task =>
				{
					// A null page result ends the fetch like an empty page, keeping the items
					// gathered so far.
					if (!task.Result.HasValue)
					{
						finishInMainThread = () =>
						{
							Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelListUpdated);
						};
						FetchFinished = true;
						UnityEngine.Debug.Log("Steam Workshop: Downloaded " + workshopItems.Count + " items");
						return;
					}

					var file = task.Result.Value;
					// Each non-empty page adds its installed entries and requests the next page.
					// For example, if pages 1 and 2 have items and page 3 is empty, the fetch ends
					// after three requests.
					if (file.ResultCount > 0)
					{
						workshopItems.AddRange(file.Entries.Where(item => item.IsInstalled));
						FetchPage(page + 1);
					}
					else
					{
						finishInMainThread = () =>
						{
							Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.LevelListUpdated);
						};
						FetchFinished = true;
						UnityEngine.Debug.Log("Steam Workshop: Downloaded " + workshopItems.Count + " items");
					}

					// The page result is disposed after its entries have been read.
					file.Dispose();
				});
		}

		private void OnItemSubscribed(AppId id, PublishedFileId fileId)
		{
			// Events for other apps are ignored.
			if (id != 1124180)
			{
				return;
			}
			UnityEngine.Debug.Log(string.Format("Item subscribed {0}, {1}", id, fileId));
			Fetch();
		}

		private void OnItemInstalled(AppId id, PublishedFileId fileId)
		{
			if (id != 1124180)
			{
				return;
			}
			UnityEngine.Debug.Log(string.Format("Item installed {0}, {1}", id, fileId));
			Fetch();
		}

		private void OnItemUnsubscribed(AppId id, PublishedFileId fileId)
		{
			if (id != 1124180)
			{
				return;
			}
			UnityEngine.Debug.Log(string.Format("Item unsubscribed {0}, {1}", id, fileId));
			Fetch();
		}

		public Task<UgcBackendAvailable> IsBackendAvailableAsync()
		{
			// Not valid gives (false, false); valid but not logged on gives (true, false).
			if (!SteamClient.IsValid)
			{
				return Task.FromResult(new UgcBackendAvailable(false, false));
			}
			if (!SteamClient.IsLoggedOn)
			{
				return Task.FromResult(new UgcBackendAvailable(true, false));
			}
			return Task.FromResult(new UgcBackendAvailable(true, true));
		}

		public async Task<UgcUploadResult> UploadAsync(LevelDefinition levelDefinition)
		{
			var customLevelSteamId =
				await Ctx.Deps.StorageController.GetOwnCustomLevelStorageId(ExternalStorage.SteamWorkshop, levelDefinition);

			var previewImg = await Ctx.Deps.StorageController.CreatePreview(levelDefinition);

			var difficulty = IUgcConnector<ulong>.DifficultyToString(levelDefinition);

			var error = Ctx.Deps.StorageController.CopyLevelForWorkshopUpload(levelDefinition.Uuid);
			if (error != "Success")
			{
				return new UgcUploadResult(false, error);
			}

			var scoringModel = IUgcConnector<ulong>.ScoringModelToString(levelDefinition);

			var levelDirPath = Path.Combine(
				Ctx.Deps.StorageController.LevelDirPath(levelDefinition.Storage, levelDefinition.Uuid),
				"WorkshopUpload");

			// A stored file id edits that item; otherwise a new community file is created.
			var editor = customLevelSteamId != null
				? new Editor((PublishedFileId)customLevelSteamId.Value)
				: Editor.NewCommunityFile;
			var fileChange
				= editor.WithTitle(levelDefinition.Name)
					.WithContent(levelDirPath)
					.WithTag(scoringModel)
					.WithTag(difficulty)
					.WithTag("ToS202206")
					.WithPublicVisibility()
					.WithMetaData("Consent to license: " + DateTime.Now)
					.WithPreviewFile(previewImg)
					.ForAppId(1124180);
			var result = await fileChange.SubmitAsync();
			// The id is stored whenever Steam returns one, even if the submit was not successful,
			// so a retry edits the same item.
			if (result.FileId != 0)
			{
				await Ctx.Deps.StorageController.StoreCustomLevelSteamId(ExternalStorage.SteamWorkshop, levelDefinition, (ulong)result.FileId);
			}
			if (result.NeedsWorkshopAgreement)
			{
				// If Steam requires the workshop agreement, the item page opens in the overlay.
				Ctx.Deps.SocialLinks.OpenSteamWorkshopInOverlay((ulong)result.FileId);
			}
			if (result.Success)
			{
				return new UgcUploadResult(true);
			}
			else if (result.Result == Result.LimitExceeded)
			{
				return new UgcUploadResult(false, "SteamLimitExceeded");
			}
			else if (result.Result == Result.FileNotFound)
			{
				// When the stored item no longer exists, its id is deleted so the next upload
				// creates a new file.
				Ctx.Deps.StorageController.DeleteCustomLevelSteamId(ExternalStorage.SteamWorkshop, levelDefinition);
				return new UgcUploadResult(false, "SteamItemMissing");
			}
			else
			{
				return new UgcUploadResult(false, result.Result.ToString());
			}
		}
	}
}
