/*
 * Drives the main menu's tab area, its five overlay pages (map detail, credits, saves, leaderboard
 * and new-game settings), and the close-menu and quit buttons. The Show methods store the map, the
 * settings and an optional custom list and screenshot in fields, then set ShownOverlayPage. Its
 * setter calls ShownOverlayPageChanged, which builds one DOTween sequence: it fades the other
 * overlays out, swaps page visibility in a callback and fades the chosen page in. Setting None
 * clears those fields and shows the active tab again. Whenever the main menu becomes visible, a
 * coroutine waits for the game or the editor to load, then sets the close button's enabled state
 * and tooltip, which EscCanCloseMenu also reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Context;
using Game.Controller;
using Game.Hud.MainMenu.Pages;
using Game.Level;
using static Game.Level.StorageController;
using UnityEngine;
using UnityEngine.Localization;
using Utils;

namespace Game.Hud.MainMenu
{
	public class GameMenu : AbstractUiView
	{
		#region Constants

		// Constants
		private const float AnimationDuration = 0.5f;

		#endregion

		#region Inspector Editor

		// Inspector Editor
		[Header("UI Elements")]
		[SerializeField]
		private TabController tabController = null!;

		[SerializeField]
		private UIElements.NormalButton closeMenuButton = null!;

		[SerializeField]
		private Tooltip closeMenuButtonTooltip = null!;

		[Header("Overlay pages")]
		[SerializeField]
		private MapDetailPage mapDetailsPage = null!;

		[SerializeField]
		private CanvasGroup mapDetailsPageGroup = null!;

		[Space]
		[SerializeField]
		private CreditsPage creditsPage = null!;

		[SerializeField]
		private CanvasGroup creditsPageGroup = null!;

		[Space]
		[SerializeField]
		private SavesPage savesPage = null!;

		[SerializeField]
		private CanvasGroup savesPageGroup = null!;

		[Space]
		[SerializeField]
		private LeaderboardPage leaderboardPage = null!;

		[SerializeField]
		private CanvasGroup leaderboardPageGroup = null!;

		[Space]
		[SerializeField]
		private NewGameSettingsPage newGameSettingsPage = null!;

		[SerializeField]
		private CanvasGroup newGameSettingsPageGroup = null!;
		
		[Header("Localizations")]
		[SerializeField]
		private CachedLocalizedString lsSaveBeforeQuittingTitle = null!;

		[SerializeField]
		private CachedLocalizedString lsSaveBeforeQuittingDescription = null!;

		[SerializeField]
		private CachedLocalizedString lsYes = null!;

		[SerializeField]
		private CachedLocalizedString lsNo = null!;

		[SerializeField]
		private CachedLocalizedString lsGameLoading = null!;

		[SerializeField]
		private CachedLocalizedString lsEmptyLevel = null!;

		[SerializeField]
		private CachedLocalizedString lsContinueGame = null!;

		[SerializeField]
		private CachedLocalizedString lsEditMap = null!;

		[SerializeField]
		private CachedLocalizedString lsNewGame = null!;

		#endregion

		#region Fields and Autoproperties

		// Fields and Autoproperties
		[Header("State")]
		[SerializeField]
		private OverlayPageType shownOverlayPage;

		/// <summary>
		/// The custom map list and screenshot reach only the map detail and new-game settings
		/// pages, and are cleared when the overlay returns to None.
		/// </summary>
		private List<LevelDefinition>? customMapListForDetails;

		/// <summary>
		/// The overlay transition in progress, or null once it has completed, because its own
		/// OnComplete resets it.
		/// </summary>
		private Sequence? selectedMenuAnimation;

		/// <summary>
		/// These hold the map and settings the overlay was opened for. The transition callbacks
		/// dereference them with !, so a Show method must set them before it changes
		/// ShownOverlayPage.
		/// </summary>
		private LevelDefinition? shownMap;

		private IMapSettings? shownMapSettings;

		private Texture? customScreenshotForDetails;

		#endregion

		#region Events and Delegates

		// Events and Delegates

		#endregion

		#region Properties and Indexers

		// Properties and Indexers
		public TabController TabController => tabController;

		public OverlayPageType ShownOverlayPage
		{
			get => shownOverlayPage;
			set
			{
				// Setting the page that is already shown does nothing, so no transition restarts.
				if (value == shownOverlayPage)
					return;

				var previousPage = shownOverlayPage;
				shownOverlayPage = value;
				if (shownOverlayPage == OverlayPageType.None)
				{
					// The running transition is completed first, so its pending callback still
					// reads the map fields before they are cleared below.
					selectedMenuAnimation?.Complete(true);
					shownMap = null;
					shownMapSettings = null;
					customMapListForDetails = null;
					customScreenshotForDetails = null;
				}

				// The previous page is passed on so the saves, leaderboard and new-game settings
				// pages can tell whether they were opened from the map detail page.
				ShownOverlayPageChanged(previousPage);
			}
		}

		#endregion

		#region Methods

		// Methods
		protected override void Awake()
		{
			base.Awake();
			
			// The backing field is set directly so that no transition runs. Every page is hidden
			// and fully transparent, so its first fade-in starts from alpha 0.
			shownOverlayPage = OverlayPageType.None;
			
			mapDetailsPage.Hide();
			mapDetailsPageGroup.alpha = 0;

			creditsPage.Hide();
			creditsPageGroup.alpha = 0;

			savesPage.Hide();
			savesPageGroup.alpha = 0;

			leaderboardPage.Hide();
			leaderboardPageGroup.alpha = 0;

			newGameSettingsPage.Hide();
			newGameSettingsPageGroup.alpha = 0;

			// The close button stays disabled, with the loading tooltip, until the coroutine below
			// has decided its state.
			closeMenuButton.ButtonState = UIElements.CustomButtonState.Disabled;
			closeMenuButtonTooltip.DynamicLocalizedText = lsGameLoading;

			// After subscribing, the handler is called once with the current visibility, in case
			// the menu is already shown.
			Deps.EventManager.MainMenuVisibilityChanged += OnMainMenuVisibilityChanged;
			
			OnMainMenuVisibilityChanged(Deps.MenuController.MainMenuShown);
		}

		private void OnDestroy()
		{
			Deps.EventManager.MainMenuVisibilityChanged -= OnMainMenuVisibilityChanged;
		}

		private void OnMainMenuVisibilityChanged(bool shown)
		{
			// Hiding the menu leaves the close button as it is; its state is recomputed only when
			// the menu is shown.
			if(!shown)
				return;
			
			StopCoroutine(UpdateCloseMenuButtonFunctionality());
			StartCoroutine(UpdateCloseMenuButtonFunctionality());
		}
		
		private IEnumerator UpdateCloseMenuButtonFunctionality()
		{
			// Polls once per frame until either the game controller or the editor controller
			// reports Loaded, and the active level is not flagged as deleted.
			while ((Deps.GameController?.Loaded != true && Deps.EditorController?.Loaded != true) ||
			       Deps.SceneController.ActiveLevelDeleted)
				yield return null;

			// Applies in play mode when a save is loaded without a new game, or when there is no
			// current level. The button then continues the game, unless there is no level or the
			// load was aborted by an error; in that case it is disabled with the empty-level
			// tooltip.
			if (Deps.CurrentMode == GameMode.Play && 
			    ((!Deps.LevelController.NewGameStarted && Deps.GameController.LoadedSave != null) || 
			     Deps.LevelController.CurrentLevel == null))
			{
				if (Deps.LevelController.CurrentLevel == null || Deps.SceneController.ErrorAbortedLoad)
				{
					closeMenuButton.ButtonState = UIElements.CustomButtonState.Disabled;
					closeMenuButtonTooltip.DynamicLocalizedText = lsEmptyLevel;
					yield break;
				}
				closeMenuButton.ButtonState = UIElements.CustomButtonState.Default;
				closeMenuButtonTooltip.DynamicLocalizedText = lsContinueGame;
				yield break;
			}

			// The remaining cases are checked in order: a started new game, then editor mode, then
			// any current level. Only if none applies is the button left disabled with the loading
			// tooltip. Example: play mode with a new game started and a level present fails the
			// first test and lands here.
			if (Deps.LevelController.NewGameStarted)
			{
				closeMenuButton.ButtonState = UIElements.CustomButtonState.Default;
				closeMenuButtonTooltip.DynamicLocalizedText = lsNewGame;
			}
			else if (Deps.CurrentMode == GameMode.Editor)
			{
				closeMenuButton.ButtonState = UIElements.CustomButtonState.Default;
				closeMenuButtonTooltip.DynamicLocalizedText = lsEditMap;
			}
			else if (Deps.LevelController.CurrentLevel != null)
			{
				closeMenuButton.ButtonState = UIElements.CustomButtonState.Default;
				closeMenuButtonTooltip.DynamicLocalizedText = lsContinueGame;
			}
			else
			{
				closeMenuButton.ButtonState = UIElements.CustomButtonState.Disabled;
				closeMenuButtonTooltip.DynamicLocalizedText = lsGameLoading;
			}
		}

		public void CloseOverlayPage()
		{
			ShownOverlayPage = OverlayPageType.None;
		}

		/// <summary>
		/// A repeat call is ignored only when the page, an equal map and the very same settings
		/// instance are all given again; the settings are compared by reference.
		/// </summary>
		public void ShowMapDetail(LevelDefinition levelDefinition, IMapSettings? startSettings, 
			List<LevelDefinition>? customMapList = null, Texture? customScreenshot = null)
		{
			if (ShownOverlayPage == OverlayPageType.MapDetail && Equals(shownMap, levelDefinition) &&
			    shownMapSettings == startSettings)
				return;

			shownMap = levelDefinition;
			shownMapSettings = startSettings;
			customMapListForDetails = customMapList;
			customScreenshotForDetails = customScreenshot;
			ShownOverlayPage = OverlayPageType.MapDetail;
		}

		/// <summary>
		/// A one-shot action that the map detail transition runs after the page is filled, then
		/// clears. No other page type invokes it.
		/// </summary>
		private Action? doAfterOverlayShown;
		public void ShowMapDetailNewGame(LevelDefinition map, List<LevelDefinition>? customMapList = null)
		{
			doAfterOverlayShown = mapDetailsPage.NewGameClicked;
			// A fresh DefaultSettings instance never matches the stored settings by reference, so
			// ShowMapDetail never skips this call as a repeat.
			ShowMapDetail(map, new DefaultSettings(), customMapList);
		}

		public void ShowCredits()
		{
			// Credits need no map, so the running transition is finished and the map fields are
			// cleared before switching.
			selectedMenuAnimation?.Complete(true);
			shownMap = null;
			shownMapSettings = null;
			ShownOverlayPage = OverlayPageType.Credits;
		}

		public void ShowSaves(LevelDefinition levelDefinition, IMapSettings startSettings)
		{
			if (ShownOverlayPage == OverlayPageType.Saves && Equals(shownMap, levelDefinition)
			    && shownMapSettings == startSettings)
				return;

			// The custom map list and screenshot are left as they are; the saves page does not
			// receive them.
			shownMap = levelDefinition;
			shownMapSettings = startSettings;
			ShownOverlayPage = OverlayPageType.Saves;
		}

		public void ShowLeaderboard(LevelDefinition levelDefinition, IMapSettings startSettings)
		{
			if (ShownOverlayPage == OverlayPageType.Leaderboard && Equals(shownMap, levelDefinition)
			    && shownMapSettings == startSettings)
				return;

			shownMap = levelDefinition;
			shownMapSettings = startSettings;
			ShownOverlayPage = OverlayPageType.Leaderboard;
		}

		public void ShowNewGameSettings(LevelDefinition levelDefinition, IMapSettings startSettings,
			List<LevelDefinition>? customMapList = null, Texture? customScreenshot = null)
		{
			if (shownOverlayPage == OverlayPageType.NewGameSettings && Equals(shownMap, levelDefinition)
			    && shownMapSettings == startSettings)
				return;
			shownMap = levelDefinition;
			shownMapSettings = startSettings;
			customMapListForDetails = customMapList;
			customScreenshotForDetails = customScreenshot;
			ShownOverlayPage = OverlayPageType.NewGameSettings;
		}

		public void ShowCurrentGame()
		{
			// Tab indices are positions in the tab configuration. The values 1, 2 and 3 here, and
			// 0 in GetShownMaps, must follow any reordering of the tabs.
			tabController.ShowTab(1);
		}

		public void ShowAddGame()
		{
			tabController.ShowTab(3);
		}

		public void ShowOptions(int subTabIndex = 0)
		{
			tabController.ShowTabAndSubTab(2, subTabIndex);
		}

		public List<LevelDefinition>? GetShownMaps()
		{
			// Returns the visible map list only while tab 0 is active and its page is a MapsMenu;
			// otherwise it returns null.
			if (tabController.TabConfiguration.ActiveTabIndex != 0)
				return null;

			if (tabController.TabConfiguration.Tabs[0].MenuPage is MapsMenu m)
				return m.GetShownMaps();
			return null;
		}


		private void ShownOverlayPageChanged(OverlayPageType previousPage)
		{
			// Completing the old sequence with its callbacks runs its hide/show step at once. This
			// must happen before the new sequence is assigned, because the old OnComplete sets the
			// field to null.
			if (selectedMenuAnimation != null)
				selectedMenuAnimation.Complete(true);
			selectedMenuAnimation = DOTween.Sequence();
			selectedMenuAnimation.OnComplete(() => selectedMenuAnimation = null);
			
			switch (ShownOverlayPage)
			{
				case OverlayPageType.None:
					// None fades every overlay out, then hides all of them and shows the active
					// tab again.
					selectedMenuAnimation.Join(mapDetailsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(creditsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(savesPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(leaderboardPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(newGameSettingsPageGroup.DOFade(0, AnimationDuration / 2))
						.AppendCallback(() =>
							{
								mapDetailsPage.Hide();
								creditsPage.Hide();
								savesPage.Hide();
								leaderboardPage.Hide();
								newGameSettingsPage.Hide();
								tabController.ReShowActiveTab();
							}
						).Play();
					break;
				case OverlayPageType.MapDetail:
					// The active tab is hidden at once, without a fade. The other four overlays
					// fade out in parallel. The callback is appended at 0.25 s, and the final Join
					// starts the map detail fade-in at that same point, so the page is filled
					// before it becomes visible.
					tabController.HideActiveTab();
					selectedMenuAnimation.Join(creditsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(savesPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(leaderboardPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(newGameSettingsPageGroup.DOFade(0, AnimationDuration / 2))
						.AppendCallback(() =>
					{
						creditsPage.Hide();
						savesPage.Hide();
						leaderboardPage.Hide();
						newGameSettingsPage.Hide();
						mapDetailsPage.Show();
						mapDetailsPage.ShowForLevel(shownMap!, shownMapSettings!, customMapListForDetails, customScreenshotForDetails);
						mapDetailsPage.ShowPage();
						// The input controller points navigation at the page's first selected
						// object.
						Deps.InputController.SetNavigationIfActive(mapDetailsPage.GetPageFirstSelected());
						
						// The queued action runs after the page is filled and shown, and is then
						// cleared so it fires only once.
						doAfterOverlayShown?.Invoke();
						doAfterOverlayShown = null;
					}).Join(mapDetailsPageGroup.DOFade(1, AnimationDuration / 2)).Play();
					break;
				case OverlayPageType.Credits:
					tabController.HideActiveTab();
					selectedMenuAnimation.Join(mapDetailsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(savesPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(leaderboardPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(newGameSettingsPageGroup.DOFade(0, AnimationDuration / 2))
						.AppendCallback(() =>
					{
						mapDetailsPage.Hide();
						savesPage.Hide();
						leaderboardPage.Hide();
						newGameSettingsPage.Hide();
						creditsPage.Show();
						creditsPage.ShowPage();
						Deps.InputController.SetNavigationIfActive(creditsPage.GetPageFirstSelected());
						
					}).Join(creditsPageGroup.DOFade(1, AnimationDuration / 2)).Play();
					break;
				case OverlayPageType.Saves:
					tabController.HideActiveTab();
					selectedMenuAnimation.Join(mapDetailsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(creditsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(leaderboardPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(newGameSettingsPageGroup.DOFade(0, AnimationDuration / 2))
						.AppendCallback(() =>
					{
						mapDetailsPage.Hide();
						creditsPage.Hide();
						leaderboardPage.Hide();
						newGameSettingsPage.Hide();
						savesPage.Show();
						savesPage.ShowForMap(shownMap!, shownMapSettings!, previousPage == OverlayPageType.MapDetail);
						savesPage.ShowPage();
						Deps.InputController.SetNavigationIfActive(savesPage.GetPageFirstSelected());
						
					}).Join(savesPageGroup.DOFade(1, AnimationDuration / 2)).Play();
					break;
				case OverlayPageType.Leaderboard:
					tabController.HideActiveTab();
					selectedMenuAnimation.Join(mapDetailsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(creditsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(savesPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(newGameSettingsPageGroup.DOFade(0, AnimationDuration / 2))
						.AppendCallback(() =>
						{
							mapDetailsPage.Hide();
							creditsPage.Hide();
							savesPage.Hide();
							newGameSettingsPage.Hide();
							leaderboardPage.Show();
							leaderboardPage.ShowForMap(shownMap!, shownMapSettings!, previousPage == OverlayPageType.MapDetail);
							leaderboardPage.ShowPage();
							Deps.InputController.SetNavigationIfActive(leaderboardPage.GetPageFirstSelected());
						}).Join(leaderboardPageGroup.DOFade(1, AnimationDuration / 2)).Play();
					break;
				case OverlayPageType.NewGameSettings:
					tabController.HideActiveTab();
					selectedMenuAnimation.Join(mapDetailsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(creditsPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(savesPageGroup.DOFade(0, AnimationDuration / 2))
						.Join(leaderboardPageGroup.DOFade(0, AnimationDuration / 2))
						.AppendCallback(() =>
						{
							mapDetailsPage.Hide();
							creditsPage.Hide();
							savesPage.Hide();
							leaderboardPage.Hide();
							newGameSettingsPage.Show();
							newGameSettingsPage.ShowForLevel(shownMap!, shownMapSettings!, previousPage == OverlayPageType.MapDetail, customMapListForDetails, customScreenshotForDetails);
							newGameSettingsPage.ShowPage();
							Deps.InputController.SetNavigationIfActive(newGameSettingsPage.GetPageFirstSelected());
						}).Join(newGameSettingsPageGroup.DOFade(1, AnimationDuration / 2)).Play();
					break;
			}
		}

		/// <summary>
		/// Escape closes the menu only when no overlay is open, the active tab does not claim
		/// Escape for itself, the close button is enabled and no modal blocks closing.
		/// </summary>
		public bool EscCanCloseMenu()
		{
			if (ShownOverlayPage != OverlayPageType.None)
				return false;
			if (tabController.TabConfiguration.ActiveTab.EscClosesPageInsteadOfMenu)
				return false;
			if (closeMenuButton.ButtonState == UIElements.CustomButtonState.Disabled)
				return false;
			if (Deps.UI.ModalDialog.ModalOpenPreventingMenuClose(true))
				return false;
			return true;
		}

		public void CloseMenuClicked()
		{
			if (Deps.UI.ModalDialog.ModalOpenPreventingMenuClose(true))
				return;
			
			// If the menu has been opened before, closing only hides it; the checks below apply
			// only to its first opening.
			if (!Deps.MenuController.MenuOpenForFirstTime)
			{
				Deps.MenuController.HideMainMenu();
				return;
			}
			
			
			// The condition reduces to a started new game or a loaded save. Either one resumes the
			// loaded game instead of hiding the menu.
			if ((!Deps.LevelController.NewGameStarted && Deps.GameController.LoadedSave != null) ||
			         Deps.LevelController.NewGameStarted)
			{
				Deps.SceneController.ResumeCurrentlyLoadedGame();
				return;
			}

			// Editor mode and every remaining case simply hide the menu.
			if (Deps.CurrentMode == GameMode.Editor)
			{
				Deps.MenuController.HideMainMenu();
				return;
			}

			Deps.MenuController.HideMainMenu();
		}

		public void QuitGameClicked()
		{
			// Playtime tracking stops before any dialog appears, and only if that controller
			// exists.
			Deps.SteamController?.StopPlaytimeTracking();
			// When there may be unsaved changes, a dialog offers to save first. Yes quits from the
			// save's completion callback, so the quit waits for the save; No quits at once.
			if (Deps.LevelController.SavingPossible && Deps.GameController.StateMayDifferFromSaved)
			{
				ModalDialogUiController.CreateStatic().WithTitle(lsSaveBeforeQuittingTitle)
					.WithText(lsSaveBeforeQuittingDescription).WithButton(
						lsYes,
						() => Deps.GameController.SaveGameAndWait(
							s => QuitGame(), true, true),
						"").WithButton(lsNo, QuitGame, "")
					.OverMainMenu(true).Show();
			}
			else
			{
				QuitGame();
			}
		}

		private void QuitGame()
		{
			Deps.GameController.Quit();
		}

		/// <summary>
		/// Returns the active tab's first selectable object. Overlay pages supply their own through
		/// GetPageFirstSelected during transitions.
		/// </summary>
		public GameObject GetFirstSelected()
		{
			return tabController.GetFirstSelected();
		}

		#endregion
	}
}
