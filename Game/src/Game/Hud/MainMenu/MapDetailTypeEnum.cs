/*
 * Groups shared main-menu UI declarations. It holds a serializable bundle of widgets for one
 * sub-tab, plus enums naming map detail kinds, sort columns, overlay pages and the results of an
 * upload check.
 */
using UIElements;
using UnityEngine.UI;
using UnityEngine;

namespace Game.Hud.MainMenu
{
	/// <summary>
	/// Being serializable lets Unity store these fields as inspector-assigned data on the component
	/// that holds the struct.
	/// </summary>
	[System.Serializable]
	public struct SubTabConfig
	{
		public Selectable FirstSelected;
		public TextButton TabName;
		public RectTransform TabRect;
		public CanvasGroup TabGroup;

		[Header("Assign when NOT deactivating tab when hidden")]
		public Canvas TabCanvas;
	}

	public enum MapDetailType
	{
		None, Timetable, Endless, RushHour, SaveItem
	}

	public enum MapSortingColumns
	{
		Recent,
		Name,
		Completion,
		Difficulty,
		Favorited,
		MapOrigin,
		Duration,
	}

	public enum OverlayPageType
	{
		None,
		MapDetail,
		Credits,
		Saves,
		Leaderboard,
		NewGameSettings
	}

	public enum UploadCheckResult
	{
		Ok, UnavailableInDemo, DefaultName, ScreenshotMissing, UploadInProgress
	}
}
