/*
 * Shows one category's levels as a sorted, filterable list, built on a generic list panel that
 * calls GetItems, SetItem and ItemsUpdated and uses the order and filter dictionaries at the end.
 * Awake sets the base's flags and starts a refresh. Activate subscribes to map, star, diamond and
 * level-list events that trigger further refreshes, and Deactivate removes the same handlers, so
 * the two calls must stay paired. PlayNow shows at most four recently played maps from the Waves,
 * Endless and Timetable categories. Other categories list their own maps with a shop item kept
 * last, and the first active entry is offered to input navigation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Game.Context;
using Game.Hud.LeftPanel;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Utils;
using Animator = UnityEngine.Animator;

namespace Game.Hud.MainMenu
{
	public class MapList : AbstractSortedListPanel<LevelDefinition, MapItem, MapSortingColumns>
	{
		#region Variables

		/// <summary>
		/// Static because the static sorting helpers used by OrderDictionary pass it to the score,
		/// star, diamond and wave lookups.
		/// </summary>
		private static string discriminator;

		#region Inspector Exposed

		[Header("Map Items")]
		[SerializeField]
		private MapItem mapItemPrefab;

		[SerializeField]
		private MapItemContest mapItemContest;

		[SerializeField]
		private GameObject shopItem;

		[SerializeField]
		private GameObject openSteamShopButton;

		[Space]
		[SerializeField]
		private Selectable fallbackFirstSelected;

		[SerializeField]
		private GameObject filterBar;

		[SerializeField]
		private LocalizeStringEvent modeDescriptionText;

		[Header("State")]
		[SerializeField]
		private LevelCategory displayedCategory;

		[SerializeField]
		private bool hugItemsWidth;

		[SerializeField]
		private bool lockDetailsShownState;

		[SerializeField]
		private bool lockDifficultyShownState;

		[SerializeField]
		private MapsCache mapsCache;

		[Header("Localizations")]
		[SerializeField]
		private CachedLocalizedString lsEndlessDescription;

		[SerializeField]
		private CachedLocalizedString lsTimetableDescription;

		[SerializeField]
		private CachedLocalizedString lsRushHourDescription;

		#endregion

		#region Non SerializeField

		#endregion

		#region Non-inspector variables

		/// <summary>
		/// Used only when hugItemsWidth is set, together with ItemBufferSpace on each side of the
		/// items.
		/// </summary>
		private const float ItemWidth = 560f;

		private const float ItemBufferSpace = 60f;

		#endregion

		#endregion

		#region Properties

		protected override bool ManualLayout => false;

		protected override MapSortingColumns DefaultColumn => MapSortingColumns.Recent;

		public LevelCategory DisplayedCategory => displayedCategory;

		#endregion

		#region Unity lifecycle

		/// <summary>
		/// The base flags are set before anything else runs, and a refresh starts only while the
		/// object is active; otherwise a warning is logged.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			AutomaticUpdate = false;
			ClearOnDisable = true;
			LazyInitiated = true;
			OrderDir = OrderDirEnum.Desc;
			if (!gameObject.activeSelf) Debug.LogWarning("Not active");

			if (gameObject.activeSelf)
				RefreshInMultipleFrames(false);

			// Falls back to a MapsCache on a parent when none is assigned; LevelItems and
			// RecentlyPlayedItems read from it.
			if (mapsCache == null) mapsCache = GetComponentInParent<MapsCache>();
		}

		/// <summary>
		/// Left empty so virtual calls to the show and hide hooks do nothing, while OnEnable and
		/// OnDisable call the base versions directly.
		/// </summary>
		protected override void OnShow() { }

		protected override void OnHide() { }

		protected override void OnEnable()
		{
			base.OnEnable();
			base.OnShow();
			// Each timed mode gets its own description string; PlayNow and any other category hide
			// the text object instead.
			switch (DisplayedCategory)
			{
				case LevelCategory.Endless:
					modeDescriptionText.StringReference = lsEndlessDescription;
					modeDescriptionText.gameObject.SetActiveWithCheck(true);

					break;
				case LevelCategory.Timetable:
					modeDescriptionText.StringReference = lsTimetableDescription;
					modeDescriptionText.gameObject.SetActiveWithCheck(true);
					break;
				case LevelCategory.Waves:
					modeDescriptionText.StringReference = lsRushHourDescription;
					modeDescriptionText.gameObject.SetActiveWithCheck(true);
					break;
				default:
					modeDescriptionText.gameObject.SetActiveWithCheck(false);
					break;
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			base.OnHide();
		}

		#endregion

		#region Unity event functions

		#endregion

		#region Public methods

		/// <summary>
		/// Subscriptions use +=, so calling Activate twice without Deactivate in between registers
		/// each handler twice and refreshes twice per event.
		/// </summary>
		public void Activate()
		{
			Deps.EventManager.MapDeleted += OnMapDeleted;
			Deps.EventManager.StarAwarded += OnStarAwarded;
			Deps.EventManager.DiamondAwarded += OnDiamondAwarded;

			Deps.EventManager.StartListening(Deps.EventManager.LevelListUpdated, DataChanged, false);

			// PlayNow does not start the coroutine that moves navigation to the first map.
			if (DisplayedCategory != LevelCategory.PlayNow)
				StartCoroutine(UpdateSelectedMap());
		}

		public void Deactivate()
		{
			Deps.EventManager.MapDeleted -= OnMapDeleted;
			Deps.EventManager.StarAwarded -= OnStarAwarded;
			Deps.EventManager.DiamondAwarded -= OnDiamondAwarded;

			Deps.EventManager.StopListening(Deps.EventManager.LevelListUpdated, DataChanged);
		}

		private void OnMapDeleted(LevelDefinition deletedMap)
		{
			RefreshInMultipleFrames(false);
		}

		/// <summary>
		/// Stars refresh only the PlayNow list, while diamonds below refresh the list in any
		/// category.
		/// </summary>
		private void OnStarAwarded(LevelDefinition level)
		{
			if (DisplayedCategory == LevelCategory.PlayNow)
			{
				RefreshInMultipleFrames(true);
			}
		}

		private void OnDiamondAwarded(LevelDefinition level)
		{
			RefreshInMultipleFrames(true);
		}

		private void DataChanged(object[] arg0)
		{
			RefreshInMultipleFrames(false);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Returns the Completion sort key. For Score maps, no saved score (-1) gives 0; otherwise
		/// the score is a percentage of PerfectScore. For Economy maps, stars count double and a
		/// diamond adds 1, so 3 stars plus a diamond gives 7. For RushHour maps, the saved wave
		/// count is banded: exactly 10 gives 3, 6 or more gives 2, 3 or more gives 1, so 7 waves
		/// gives 2.
		/// </summary>
		private static int GetMapScoreForSorting(LevelDefinition levelDefinition)
		{
			switch (levelDefinition.ScoringModel)
			{
				case ScoringModel.Score:
					int score = Ctx.Deps.StorageController.GetScore(levelDefinition, discriminator);
					if (score == -1)
						return 0;
					return (int)MathUtils.PercentCeiling100(score, levelDefinition.PerfectScore);
				case ScoringModel.Economy:
					int stars = Ctx.Deps.StorageController.GetStars(levelDefinition, discriminator) * 2;
					int diamonds = Ctx.Deps.TransportDemandsController.GetDiamondAchieved(levelDefinition, discriminator) ? 1 : 0;
					return stars + diamonds;
				case ScoringModel.RushHour:
					var savedWaves = Ctx.Deps.WavesScore.GetSavedWavesScore(levelDefinition, discriminator);
					if (savedWaves == null) return 0;
					var wavesAchieved = savedWaves.WavesDuration.Count;
					return wavesAchieved == 10 ? 3 : wavesAchieved >= 6 ? 2 : wavesAchieved >= 3 ? 1 : 0;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Takes the later of the newest save write and the map's own write time; on a tie the
		/// map's time is returned.
		/// </summary>
		private static DateTime GetLastWriteDateTimeForSorting(LevelDefinition levelDefinition)
		{
			DateTime saveFileLastWriteTime = Ctx.Deps.StorageController.GetMostRecentSaveWriteTime(levelDefinition);

			DateTime localmapLastWriteDateTimeForSorting = levelDefinition.LastWriteDateTime;
			if (DateTime.Compare(saveFileLastWriteTime, localmapLastWriteDateTimeForSorting) > 0)
				return saveFileLastWriteTime;
			return localmapLastWriteDateTimeForSorting;
		}

		#endregion

		#region AbstractSortedListPanel implementation

		protected override MapItem GetItemPrefab() => mapItemPrefab;

		/// <summary>
		/// Both branches run the base's SortAndFilterEnumerable. PlayNow also hides the contest
		/// entry, which SetSpecialMapItemIndexes then skips because it is not active.
		/// </summary>
		protected override IList<LevelDefinition> GetItems()
		{
			List<LevelDefinition> filteredMaps = new List<LevelDefinition>();

			if (displayedCategory == LevelCategory.PlayNow)
			{
				filteredMaps = SortAndFilterEnumerable(RecentlyPlayedItemsAcrossModes()).ToList();
				mapItemContest.Hide();
			}
			else
			{
				filteredMaps = SortAndFilterEnumerable(LevelItems(displayedCategory)).ToList();

				return filteredMaps;
			}

			return filteredMaps;
		}

		/// <summary>
		/// The lock flags are copied onto each item before the base binds the level to it.
		/// </summary>
		protected override void SetItem(MapItem panelItem, LevelDefinition item, bool evenItem)
		{
			panelItem.LockDifficultyShownState = lockDifficultyShownState;
			panelItem.LockDetailsShownState = lockDetailsShownState;

			base.SetItem(panelItem, item, evenItem);
		}

		protected override void ItemsUpdated()
		{
			// Interaction follows the shown state after each rebuild.
			CanvasGroup.interactable = IsShown();
			if (hugItemsWidth)
			{
				var activeItemsCount = GetActiveItemsCount(true);
				// With 3 active items the width is 60 + 3 × 560 + 60 = 1800, capped at the
				// parent's width minus 80.
				var width = Mathf.Min(ItemBufferSpace + activeItemsCount * ItemWidth + ItemBufferSpace, ((RectTransform)transform.parent.transform).sizeDelta.x - 80);
				RectTransform.sizeDelta = new Vector2(width, RectTransform.sizeDelta.y);
			}

			// Sibling order is fixed before the base finishes its update.
			SetSpecialMapItemIndexes();
			base.ItemsUpdated();
		}

		#endregion

		#region Local methods

		/// <summary>
		/// Puts an active contest entry first and the shop entry last; the shop is hidden in
		/// PlayNow, while the shop button is always switched on.
		/// </summary>
		private void SetSpecialMapItemIndexes()
		{
			if (mapItemContest.isActiveAndEnabled)
				mapItemContest.transform.SetAsFirstSibling();

			openSteamShopButton.SetActive(true);
			var shouldShowShop = displayedCategory != LevelCategory.PlayNow;
			shopItem.SetActive(shouldShowShop);
			if (shouldShowShop)
				shopItem.transform.SetAsLastSibling();
		}

		private List<LevelDefinition> RecentlyPlayedItems(IEnumerable<LevelDefinition> levelDefinitions)
		{
			// Maps each level uuid to its newest save write time. Saves with a null uuid form a
			// null-key group that is dropped before ToDictionary.
			Dictionary<string, DateTime> lastSaveTimes = mapsCache.GetSaves()
				.GroupBy((saveFile) => saveFile.LevelUuid)
				.Where((file) => file.Key != null)
				.ToDictionary((saveFiles) => saveFiles.Key,
					(saveFiles) =>
						saveFiles.OrderByDescending((saveFile) => saveFile.LastWriteTime)
							.Select((saveFile) => saveFile.LastWriteTime)
							.FirstOrDefault());

			// Levels without a uuid are only logged here and are excluded by the first filter
			// below.
			levelDefinitions.Where((levelDefinition) => !ObjectUtils.NotNull(levelDefinition.Uuid))
				.ForEach(levelDefinition =>
			{
				Debug.LogWarning(
					$"Level without uuid {levelDefinition.Name} in {levelDefinition.Storage}");
			});

			// Community, Steam and ModIo maps are kept even without a save, while other maps need
			// at least one save. Ordering uses the later of the save time and the map's write
			// time. Distinct then keeps the first occurrence of any duplicate, which preserves
			// that order.
			return levelDefinitions.Where(levelDefinition => ObjectUtils.NotNull(levelDefinition.Uuid))
				.Where(levelDefinition =>
				{
					var storage = levelDefinition.Storage;
					return storage == Storage.Community || storage == Storage.Steam || storage == Storage.ModIo || lastSaveTimes.ContainsKey(levelDefinition.Uuid);
				})
				.OrderByDescending(levelDefinition =>
					lastSaveTimes.ContainsKey(levelDefinition.Uuid) &&
					lastSaveTimes[levelDefinition.Uuid] > levelDefinition.LastWriteDateTime
						? lastSaveTimes[levelDefinition.Uuid]
						: levelDefinition.LastWriteDateTime)
				.Distinct()
				.ToList();
		}

		private List<LevelDefinition> RecentlyPlayedItemsAcrossModes()
		{
			IEnumerable<LevelDefinition> waveMaps = LevelItems(LevelCategory.Waves);
			IEnumerable<LevelDefinition> endlessMaps = LevelItems(LevelCategory.Endless);
			IEnumerable<LevelDefinition> timetableMaps = LevelItems(LevelCategory.Timetable);

			// Takes the four most recent maps across the three modes; GetItems then sorts and
			// filters only these four.
			return RecentlyPlayedItems(waveMaps.Concat(endlessMaps).Concat(timetableMaps)).Take(4).ToList();
		}

		private List<LevelDefinition> LevelItems(LevelCategory category)
		{
			return mapsCache.GetLevelDefinitions(category).ToList();
		}

		private IEnumerator UpdateSelectedMap()
		{
			// Waits until more than two children exist or five seconds pass, then sets navigation
			// only if the list is not empty.
			yield return new WaitUntilWithTimeout(() => ItemList.childCount > 2, 5f, false);

			if (ItemList.childCount != 0)
				Deps.InputController.SetNavigationIfActive(GetFirstSelectableMapItem());
		}

		/// <summary>
		/// Returns the Selectable on the first active child's MapItem or, failing that, on its
		/// contest item. With no children, no active child or no Selectable found, it returns
		/// fallbackFirstSelected.
		/// </summary>
		public GameObject GetFirstSelectableMapItem()
		{
			if (ItemList.childCount == 0)
				return fallbackFirstSelected.gameObject;

			Transform firstActiveItem = null;
			for (int i = 0; i < ItemList.childCount; i++)
			{
				if (ItemList.GetChild(i).gameObject.activeSelf)
				{
					firstActiveItem = ItemList.GetChild(i);
					break;
				}
			}

			if (firstActiveItem == null)
				return fallbackFirstSelected.gameObject;

			MapItem firstMapItem = firstActiveItem.GetComponentInChildren<MapItem>();
			GameObject selectableObject;
			if (firstMapItem != null)
			{
				selectableObject = firstMapItem.transform.GetComponent<Selectable>()?.gameObject;
			}
			else
			{
				selectableObject = firstActiveItem.GetComponentInChildren<MapItemContest>()
					?.transform.GetComponent<Selectable>()
					?.gameObject;
			}

			return selectableObject != null ? selectableObject : fallbackFirstSelected.gameObject;
		}

		/// <summary>
		/// Collects levels from active children in sibling order. Children without a
		/// MapItemBase&lt;LevelDefinition&gt;, or whose Item is null, are skipped.
		/// </summary>
		public List<LevelDefinition> GetShownMaps()
		{
			List<LevelDefinition> maps = new List<LevelDefinition>();
			for (int i = 0; i < ItemList.childCount; i++)
			{
				Transform child = ItemList.GetChild(i);
				if (child.gameObject.activeSelf)
				{
					LevelDefinition map = child.GetComponent<MapItemBase<LevelDefinition>>()?.Item;
					if (map != null) maps.Add(map);
				}
			}

			return maps;
		}

		/// <summary>
		/// Each sort handler passes its column and the clicked button to the base's ChangeOrder.
		/// </summary>
		public void SortByRecentClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.Recent, sortingButton);
		}

		public void SortByNameClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.Name, sortingButton);
		}

		public void SortByCompletionClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.Completion, sortingButton);
		}

		public void SortByDifficultyClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.Difficulty, sortingButton);
		}

		public void SortByFavoritedClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.Favorited, sortingButton);
		}

		public void SortByMapOriginClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.MapOrigin, sortingButton);
		}

		public void SortByDurationClicked(SortingButton sortingButton)
		{
			ChangeOrder(MapSortingColumns.Duration, sortingButton);
		}

		/// <summary>
		/// Reapplies the Name filter with the field's current text.
		/// </summary>
		public void FilterByName(TMP_InputField field)
		{
			SetFilter(MapSortingColumns.Name, field.text);
		}

		/// <summary>
		/// Keys are computed per level. Recent uses the later of the save and map write times,
		/// Completion uses the banded score, and Favorited sorts on membership in the saved
		/// favorites.
		/// </summary>
		protected override Dictionary<MapSortingColumns, Func<LevelDefinition, object>> OrderDictionary { get; } =
			new Dictionary<MapSortingColumns, Func<LevelDefinition, object>>()
			{
				{ MapSortingColumns.Recent, LevelDefinition => GetLastWriteDateTimeForSorting(LevelDefinition) },
				{ MapSortingColumns.Name, LevelDefinition => LevelDefinition.Name },
				{ MapSortingColumns.Completion, LevelDefinition => GetMapScoreForSorting(LevelDefinition)  },
				{ MapSortingColumns.Difficulty, LevelDefinition => LevelDefinition.Difficulty },
				{ MapSortingColumns.Favorited, LevelDefinition =>  PlayerSettings.GetFavoriteMaps().Contains(LevelDefinition.Uuid)},
				{ MapSortingColumns.MapOrigin, LevelDefinition => LevelDefinition.Storage },
				{ MapSortingColumns.Duration, LevelDefinition => LevelDefinition.TotalTime },
			};

		/// <summary>
		/// Case-insensitive substring match through ToLower on both sides; an empty value matches
		/// every level because Contains("") is true.
		/// </summary>
		protected override Dictionary<MapSortingColumns, Func<LevelDefinition, string, bool>> FilterDictionary { get; } =
			new Dictionary<MapSortingColumns, Func<LevelDefinition, string, bool>>()
			{
				{ MapSortingColumns.Name, (levelDefinition, value) => levelDefinition.Name.ToLower().Contains(value.ToLower()) }
			};

		#endregion
	}
}
