/*
 * Shows the detail rows for either a level definition or a save file, and toggles which row groups
 * are visible according to MapDetailType. SetItem for a level fills the duration, train and
 * station counts and picks the type from the level's category. SetItem for a save file fills the
 * save date, save time and in-game time and selects SaveItem. Each overload clears the item cached
 * by the other, and the ActiveMapDetail setter reapplies row visibility only when the type
 * changes. A GameSaved event refreshes the view when it is showing the current level.
 */
using System.Globalization;
using Game.Context;
using Game.Controller;
using Game.Level;
using static Game.Level.StorageController;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.MainMenu
{
	[ExecuteInEditMode]
	public class MapDetail : AbstractUiView
	{
		#region Constants

		#endregion

		#region Inspector Editor

		[Header("UI Elements")]
		[SerializeField]
		private GameObject detailMapDuration = null!;

		[SerializeField]
		private GameObject detailScheduleCount = null!;

		[SerializeField]
		private GameObject detailStationCount = null!;

		[SerializeField]
		private GameObject detailLastSaveDate = null!;

		[SerializeField]
		private GameObject detailLastSaveTime = null!;

		[SerializeField]
		private GameObject detailLastSaveInGameTime = null!;

		[Space]
		[SerializeField]
		private TextMeshProUGUI detailMapDurationText = null!;

		[SerializeField]
		private TextMeshProUGUI detailScheduleCountText = null!;

		[SerializeField]
		private TextMeshProUGUI detailStationCountText = null!;

		[SerializeField]
		private TextMeshProUGUI detailLastSaveDateText = null!;

		[SerializeField]
		private TextMeshProUGUI detailLastSaveTimeText = null!;

		[SerializeField]
		private TextMeshProUGUI detailLastSaveInGameTimeText = null!;

		#endregion

		#region Fields and Autoproperties

		[Header("State")]
		[SerializeField]
		private MapDetailType activeMapDetail;

		/// <summary>
		/// Only a real change reapplies visibility, and always with actionsShown false; callers
		/// that need it true call ActiveMapDetailChanged directly.
		/// </summary>
		public MapDetailType ActiveMapDetail
		{
			get => activeMapDetail;
			set
			{
				if (activeMapDetail == value)
					return;
				activeMapDetail = value;
				ActiveMapDetailChanged();
			}
		}

		public LevelDefinition ShownLevel { get; private set; } = null!;
		private SaveFile shownSaveFile = null!;

		#endregion

		#region Events and Delegates

		#endregion

		#region Properties and Indexers

		#endregion

		#region Methods

		protected override void Awake()
		{
			base.Awake();
			Ctx.Deps.EventManager.GameSaved += OnGameSaved;
		}

		private void OnGameSaved()
		{
			// Assumes a current level exists whenever a save is reported.
			var level = Deps.LevelController.CurrentLevel!.LevelDefinition;
			
			if (!Equals(ShownLevel, level))
				return;
			// ShownLevel is cleared so that SetItem's same-item check does not skip the refresh.
			ShownLevel = null!;
			SetItem(level);
		}


		public void SetItem(LevelDefinition item)
		{
			// Clearing the save file lets a later SetItem with the same save refill its rows.
			shownSaveFile = null!;
			if (item == ShownLevel) return;
			ShownLevel = item;

			// A level without a total time shows "-" as its duration.
			if(item.TotalTime != null)
				Deps?.LocalizationController.LocalizeDuration24Limit(s => detailMapDurationText.text = s, item.TotalTime.Value);
			else
				detailMapDurationText.text = "-";
			
			detailScheduleCountText.text = item.Trains.ToString();
			detailStationCountText.text = item.Stations.ToString();

			// Unknown storage shows no detail rows, whatever the category.
			if (item.Storage == Level.Storage.Unknown)
			{
				ActiveMapDetail = MapDetailType.None;
				return;
			}

			// Example: a Waves level maps to RushHour, which shows only the station count; PlayNow
			// and any other category show nothing.
			var detailType = item.LevelCategory switch
			{
				LevelCategory.PlayNow => MapDetailType.None,
				LevelCategory.Waves => MapDetailType.RushHour,
				LevelCategory.Endless => MapDetailType.Endless,
				LevelCategory.Timetable => MapDetailType.Timetable,
				_ => MapDetailType.None
			};
			ActiveMapDetail = detailType;
		}

		public void SetItem(SaveFile item)
		{
			ShownLevel = null!;
			if (item == shownSaveFile) return;
			shownSaveFile = item;

			// The date and time follow the current culture's short date and long time patterns.
			detailLastSaveDateText.text = item.LastWriteTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
			detailLastSaveTimeText.text = item.LastWriteTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
			if(detailLastSaveInGameTimeText != null)
				detailLastSaveInGameTimeText.text = item.InGameTime.ToString();
			ActiveMapDetail = MapDetailType.SaveItem;
		}

		/// <summary>
		/// Rows per type: Timetable shows the duration and schedule count, Endless and RushHour
		/// show the station count, and SaveItem shows the save date and time plus the in-game time
		/// unless actionsShown is true. None hides them all.
		/// </summary>
		public void ActiveMapDetailChanged(bool actionsShown = false)
		{
			detailMapDuration.SetActiveWithCheck(ActiveMapDetail == MapDetailType.Timetable);
			detailScheduleCount.SetActiveWithCheck(ActiveMapDetail == MapDetailType.Timetable);
			detailStationCount.SetActiveWithCheck(ActiveMapDetail is MapDetailType.Endless or MapDetailType.RushHour);

			detailLastSaveDate.SetActiveWithCheck(ActiveMapDetail == MapDetailType.SaveItem);
			detailLastSaveTime.SetActiveWithCheck(ActiveMapDetail == MapDetailType.SaveItem);
			if (detailLastSaveInGameTimeText != null && detailLastSaveInGameTime != null)
			{
				detailLastSaveInGameTime.SetActiveWithCheck(!actionsShown && ActiveMapDetail == MapDetailType.SaveItem);
			}
		}

		private void OnDestroy()
		{
			Ctx.Deps.EventManager.GameSaved -= OnGameSaved;
		}

		#endregion
	}
}
