/*
 * Drives the HUD buttons in the screen corners: which ones are visible, interactable and toggled
 * on, depending on whether the editor or a played level is active and on the current level's
 * scoring model. UpdateButtonVisibility recomputes visibility whenever one of the events
 * subscribed in OnEnable fires, while Update checks the editor state every frame, such as whether
 * a map is loaded and whether saving is in progress. Toggles are synced with SetIsOnWithoutNotify
 * so that syncing them does not run the click handlers, and the configuration panel toggles are
 * synced one frame later by RefreshButtonStates. The public click handlers open or close menus
 * through the menu, game and configuration panel controllers, and CloseAll closes build mode and
 * the configuration panels by simulating clicks on their toggles.
 */
using System.Collections;
using FMODUnity;
using Game.Controller;
using Game.Level;
using Game.Context;
using Game.Hud.InGame.ConfigurationPanel;
using Game.Hud.InGame.ConfigurationPanel.Variants;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils;

namespace Game.Hud.InGame.PanelControllers
{
	public class MenuButtonsController : AbstractController, IMenuButtonsController
	{
		[Header("Buttons - Bottom Left")]
		[SerializeField]
		private UIElements.ToggleButton buildModeToggle;
		[SerializeField]
		private UIElements.ToggleButton systemUpgradesButton;
		[SerializeField]
		private UIElements.ToggleButton contractsMenuToggle;
		[SerializeField]
		private UIElements.ToggleButton interfaceConfigurationToggle;
		[SerializeField]
		private UIElements.ToggleButton automatedContractsManagerToggle;
		[SerializeField]
		private SystemUpgradesButtonSounds systemUpgradesButtonSounds;
		[SerializeField]
		private Canvas bottomLeftButtonsCanvas;
		[SerializeField]
		private RectTransform bottomLeftButtonsSection;

		[Header("Buttons - Bottom Right")]
		[SerializeField]
		private RectTransform bottomRightButtonsSection;

		[Header("Buttons - Top Right")]
		[SerializeField]
		private UIElements.NormalButton mainMenuButton;
		[SerializeField]
		private UIElements.NormalButton mapSettingsButton;
		[SerializeField]
		private UIElements.NormalButton saveAndShareButton;

		[Header("Buttons - Top Left")]
		[SerializeField]
		private UIElements.NormalButton playMapButton;
		[SerializeField]
		private GameObject playMapButtonHolder;
		[SerializeField]
		private Tooltip playButtonSavingTooltip;
		[SerializeField]
		private GameObject editMapButton;
		[SerializeField]
		private UIElements.NormalButton hintsButton;
		[SerializeField]
		private UIElements.NormalButton editorHintsButton;
		[SerializeField]
		private UIElements.NormalButton modeConfigurationButton;

		[SerializeField]
		private CachedLocalizedString LsSaving;

		public UIElements.ToggleButton BuildModeToggle => buildModeToggle;
		public UIElements.ToggleButton SystemUpgradesButton => systemUpgradesButton;
		public SystemUpgradesButtonSounds SystemUpgradesButtonSounds => systemUpgradesButtonSounds;

		/// <summary>
		/// mapInitialized is true once a level is loaded; in the editor it decides whether most of
		/// the buttons are interactable.
		/// </summary>
		private bool inEditor => Deps.CurrentMode == GameMode.Editor;
		private bool mapInitialized => Deps.LevelController.CurrentLevel != null;

		/// <summary>
		/// One visibility pass runs here, so the buttons are set before any event has fired.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			UpdateButtonVisibility();
		}

		/// <summary>
		/// Each subscription made here is removed in OnDisable, so visibility updates from events
		/// run only while this controller is enabled.
		/// </summary>
		void OnEnable()
		{
			Deps.EventManager.GameModeChanged += UpdateButtonVisibility;
			Deps.EventManager.MapGameModeChanged += UpdateButtonVisibility;
			Deps.EventManager.CloseAllPanels += UpdateButtonVisibility;
			Deps.EventManager.InteractionModeChanged += UpdateButtonVisibility;
			Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, new UnityAction<object[]>(OnLevelStarted));
			Deps.EventManager.FocusViewStateChanged += OnFocusViewStateChanged;
			Deps.EventManager.UIPanelVisibilityChanged += OnUIPanelVisibilityChanged;
			Deps.EventManager.GameMenuVisibilityChanged += OnGameMenuVisibilityChanged;
			Deps.EventManager.BottomBarHeightChanged += OnBottomBarHeightChanged;
			Deps.EventManager.EditorStarted += OnEditorStarted;
			Deps.EventManager.BoardCleared += UpdateButtonVisibility;
			Deps.EventManager.ConfigurationPanelVisibilityChanged += OnConfigurationPanelVisibilityChanged;
		}

		void OnDisable()
		{
			Deps.EventManager.GameModeChanged -= UpdateButtonVisibility;
			Deps.EventManager.MapGameModeChanged -= UpdateButtonVisibility;
			Deps.EventManager.CloseAllPanels -= UpdateButtonVisibility;
			Deps.EventManager.InteractionModeChanged -= UpdateButtonVisibility;
			Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, new UnityAction<object[]>(OnLevelStarted));
			Deps.EventManager.FocusViewStateChanged -= OnFocusViewStateChanged;
			Deps.EventManager.UIPanelVisibilityChanged -= OnUIPanelVisibilityChanged;
			Deps.EventManager.GameMenuVisibilityChanged -= OnGameMenuVisibilityChanged;
			Deps.EventManager.BottomBarHeightChanged -= OnBottomBarHeightChanged;
			Deps.EventManager.EditorStarted -= OnEditorStarted;
			Deps.EventManager.BoardCleared -= UpdateButtonVisibility;
			Deps.EventManager.ConfigurationPanelVisibilityChanged -= OnConfigurationPanelVisibilityChanged;
		}

		/// <summary>
		/// Works alongside UpdateButtonVisibility by reading state every frame: in the editor,
		/// button interactivity and the play button depend on whether a map is loaded and whether
		/// the editor is saving.
		/// </summary>
		void Update()
		{
			if (inEditor)
			{
				// Both toggles share the same value, so they become usable together as soon as a
				// level exists.
				BuildModeToggle.Interactable = contractsMenuToggle.Interactable = mapInitialized;

				// rush hour cannot have contracts
				systemUpgradesButton.gameObject.SetActiveWithCheck(Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour);
				// With no level loaded, the null-conditional gives null, which does not equal
				// RushHour, so the upgrades button stays visible but is set non-interactable here.
				if (SystemUpgradesButton.gameObject.activeSelf)
				{
					SystemUpgradesButton.Interactable = mapInitialized;
				}
				editMapButton.SetActiveWithCheck(false);
				playMapButton.gameObject.SetActiveWithCheck(true);

				// The play button only changes on a transition. If saving starts while the button
				// is enabled, the second branch disables it and attaches the saving note; once
				// saving ends with a map loaded, the first branch enables it again and clears the
				// note.
				bool canSimulate = mapInitialized && !Deps.EditorController.SavingInProgress;
				if (canSimulate && playMapButton.ButtonState == UIElements.CustomButtonState.Disabled)
				{
					playMapButton.ButtonState = UIElements.CustomButtonState.Default;
					playButtonSavingTooltip.TooltipAppender = null;
				}
				else if (!canSimulate && playMapButton.ButtonState != UIElements.CustomButtonState.Disabled)
				{
					playMapButton.ButtonState = UIElements.CustomButtonState.Disabled;
					if (Deps.EditorController.SavingInProgress)
					{
						// The appender fetches the localized saving text once and passes the
						// handler the original tooltip message, then a blank line, then that text
						// in parentheses.
						playButtonSavingTooltip.TooltipAppender = delegate (string messageToAppendTo, System.Action<string> handler)
						{
							LsSaving.FillLocalizedStringOnce(s =>
							{
								handler(messageToAppendTo + "\n\n(" + s + ")");
							});
						};
					}
					else
					{
						playButtonSavingTooltip.TooltipAppender = null;
					}
					
				}
				else if (!Deps.EditorController.SavingInProgress)
				{
					playButtonSavingTooltip.TooltipAppender = null;
				}
				// The mode configuration button appears only in the editor, for a loaded map whose
				// scoring model is RushHour.
				modeConfigurationButton.gameObject.SetActiveWithCheck(mapInitialized && Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour);
			}
			else
			{
				playMapButton.gameObject.SetActiveWithCheck(false);
				// Outside the editor, the edit button appears only for a loaded level that was
				// started from the editor.
				editMapButton.SetActiveWithCheck(mapInitialized && Deps.LevelController.StartSettings.FromEditor);
			}
		}

		private void OnLevelStarted(object[] args)
		{
			UpdateButtonVisibility();
			// Starting a level also places the bottom button rows against the current bottom bar
			// height.
			OnBottomBarHeightChanged();
		}

		private void OnFocusViewStateChanged(bool focusViewActive)
		{
			UpdateButtonVisibility();
		}

		private void OnUIPanelVisibilityChanged(AbstractUiView changedPanel)
		{
			UpdateButtonVisibility();
		}

		private void OnGameMenuVisibilityChanged(bool shown)
		{
			UpdateButtonVisibility();
		}

		private void OnEditorStarted(LevelDefinition levelDefinition)
		{
			UpdateButtonVisibility();
		}

		void OnConfigurationPanelVisibilityChanged(bool shown, IConfigurationPanelView changedPanel)
		{
			// RefreshButtonStates waits one frame before it reads which configuration panels are
			// shown.
			StartCoroutine(RefreshButtonStates());
		}

		private void OnBottomBarHeightChanged()
		{
			// Both rows keep their x offset and sit above the bottom bar with fixed gaps; for
			// example, a bar height of 100 puts the right row at y 170 and the left row at y 120.
			bottomRightButtonsSection.anchoredPosition = new Vector2(bottomRightButtonsSection.anchoredPosition.x, Deps.UI.BottomBarController.BottomBarHeight + 70f);
			bottomLeftButtonsSection.anchoredPosition = new Vector2(bottomLeftButtonsSection.anchoredPosition.x, Deps.UI.BottomBarController.BottomBarHeight + 20f);
		}

		private void UpdateButtonVisibility()
		{
			mainMenuButton.gameObject.SetActive(true);
			if (inEditor)
			{
				mapSettingsButton.gameObject.SetActiveWithCheck(true);
				saveAndShareButton.gameObject.SetActiveWithCheck(true);
				playMapButtonHolder.SetActiveWithCheck(true);
				hintsButton.gameObject.SetActiveWithCheck(false);
				editorHintsButton.gameObject.SetActiveWithCheck(true);
				buildModeToggle.gameObject.SetActiveWithCheck(true);
				contractsMenuToggle.gameObject.SetActiveWithCheck(true);
				automatedContractsManagerToggle.gameObject.SetActiveWithCheck(false);
			}
			else
			{
				// Outside the editor, system upgrades appear only for a loaded level with
				// contracts enabled; in the editor, Update sets this button's visibility every
				// frame.
				systemUpgradesButton.gameObject.SetActiveWithCheck(Deps.LevelController.CurrentLevel != null && Deps.LevelController.CurrentLevel.LevelDefinition.ContractsEnabled);
				mapSettingsButton.gameObject.SetActiveWithCheck(false);
				saveAndShareButton.gameObject.SetActiveWithCheck(false);
				playMapButtonHolder.SetActiveWithCheck(mapInitialized && Deps.LevelController.StartSettings.FromEditor);
				// Hints appear only in Economy levels; with no level loaded, the null-conditional
				// comparison is false and the button is hidden.
				hintsButton.gameObject.SetActiveWithCheck(Deps.GameController != null && Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy);
				editorHintsButton.gameObject.SetActiveWithCheck(false);
				modeConfigurationButton.gameObject.SetActiveWithCheck(false);

				// The contracts toggle is hidden only for RushHour levels; with no level loaded it
				// stays visible, because null does not equal RushHour.
				contractsMenuToggle.gameObject.SetActiveWithCheck(Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.RushHour);

				// build button only present when the map has placable stations, had an inventory and when the rushhour landing counter is active in emojimania.
				buildModeToggle.gameObject.SetActiveWithCheck(
					Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel != ScoringModel.Score 
					|| (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Score 
					    && Deps.LevelController.CurrentLevel.LevelDefinition.HasInventory)
					|| Deps.LevelController.CurrentLevel?.LevelDefinition.LevelCategory == LevelCategory.Tutorial);
				// The automated contracts manager toggle appears only in Economy levels and is
				// always hidden in the editor.
				automatedContractsManagerToggle.gameObject.SetActiveWithCheck(Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy);
			}

			// The toggle visuals follow the real menu and game mode state; the build toggle counts
			// as on in both Building and Buying modes.
			systemUpgradesButton.SetIsOnWithoutNotify(Deps.MenuController.SystemUpgradesShown);
			buildModeToggle.SetIsOnWithoutNotify(Deps.GameController.CurrentGameMode == GameController.GameMode.Building || Deps.GameController.CurrentGameMode == GameController.GameMode.Buying);
			contractsMenuToggle.SetIsOnWithoutNotify(Deps.MenuController.ContractsShown);

			// The configuration panel toggles are synced by this coroutine one frame later, not in
			// this pass.
			StartCoroutine(RefreshButtonStates());

			bottomLeftButtonsCanvas.sortingOrder = bottomLeftButtonsCanvas.sortingOrder;
		}

		private IEnumerator RefreshButtonStates()
		{
			// The one-frame wait means the configuration panel controller is queried on the next
			// frame, not during the event that triggered the refresh.
			yield return null;
			automatedContractsManagerToggle.SetIsOnWithoutNotify(Deps.UI.ConfigurationPanelController.IsConfigurationPanelShown(typeof(AutomatedContractsManagerPanelView)));
			interfaceConfigurationToggle.SetIsOnWithoutNotify(Deps.UI.ConfigurationPanelController.IsConfigurationPanelShown(typeof(InterfaceConfigurationPanelView)));
		}

		public void SystemUpgradesClicked()
		{
			// Clicks are ignored while a modal with focus is open, and the toggle is not resynced
			// in that case.
			if (Deps.UI.ModalDialog.ModalsWithFocusOpen())
				return;
			Deps.UI.FullscreenPanelController.HideFullscreenPanel();
			if(Deps.MenuController.SystemUpgradesShown)
			{
				Deps.MenuController.HideSystemUpgrades();
			}
			else
			{
				Deps.MenuController.ShowSystemUpgrades();
			}
			// The toggle is set to the menu state that actually results, not to what the click
			// implied.
			systemUpgradesButton.SetIsOnWithoutNotify(Deps.MenuController.SystemUpgradesShown);
		}

		public void BuildModeToggled()
		{
			if (Deps.UI.ModalDialog.ModalsWithFocusOpen())
				return;

			// Hide other opened modals
			Deps.MenuController.HideSystemUpgrades();
			Deps.MenuController.HideContracts();
			Deps.MenuController.HideMessageLog();
			Deps.UI.FullscreenPanelController.HideFullscreenPanel();

			// Pressing the toggle in build or buy mode returns to routing. Otherwise it enters
			// Building, gives the hotkey to the build toggle and takes it away from the contracts
			// toggle.
			if (Deps.ConstructionController.InConstructionMode ||
			    Deps.GameControllers.BuyController.InBuyMode)
			{
				// If in edit or buy mode, switch to normal routing mode
				Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
			}
			else
			{
				// If not in edit or buy mode, switch to edit mode
				Deps.GameController.CurrentGameMode = GameController.GameMode.Building;
				UpdateBuildToggleHotkeyState(true);
				UpdateContractsToggleHotkeyState(false);
			}
		}

		/// <summary>
		/// When the current control scheme is "Keyboard" this does nothing; for other schemes the
		/// build toggle's hotkey listening is changed at the end of the frame.
		/// </summary>
		public void UpdateBuildToggleHotkeyState(bool listenToHotkey)
		{
			// HACK: we need to reset the "InputAction" scheme in all buttons so that the key prompt is update.
			//       the delay alone does not solve the issue. It depends also on the timing of pressing the next keys.
			if (Deps.InputController.CurrentControlScheme == "Keyboard")
				return;

			StartCoroutine(UpdateBuildToggleHotkeyDelayed(listenToHotkey));
		}

		private IEnumerator UpdateBuildToggleHotkeyDelayed(bool listenToHotkey)
		{
			// WaitForEndOfFrame postpones the change until the current frame has finished
			// rendering.
			yield return new WaitForEndOfFrame();
			BuildModeToggle.ListenToAssignedAction = listenToHotkey;
		}

		public void ContractsPanelToggled()
		{
			if (Deps.UI.ModalDialog.ModalsWithFocusOpen())
				return;

			Deps.UI.FullscreenPanelController.HideFullscreenPanel();
			if (Deps.MenuController.ContractsShown)
			{
				Deps.MenuController.HideContracts();
			}
			else
			{
				Deps.MenuController.ShowContracts();
			}
			contractsMenuToggle.SetIsOnWithoutNotify(Deps.MenuController.ContractsShown);
		}

		public void UpdateContractsToggleHotkeyState(bool listenToHotkey)
		{
			// HACK: we need to reset the "InputAction" scheme in all buttons so that the key prompt is update.
			//       the delay alone does not solve the issue. It depends also on the timing of pressing the next keys.
			if (Deps.InputController.CurrentControlScheme == "Keyboard")
				return;

			// Unlike the build toggle, the contracts toggle's listening flag changes immediately,
			// with no delay.
			contractsMenuToggle.ListenToAssignedAction = listenToHotkey;
		}

		public void InterfaceConfigurationToggled()
		{
			// The panel follows the toggle's IsOn value: on shows the interface configuration
			// panel, off hides it.
			if (interfaceConfigurationToggle.IsOn)
			{
				Deps.UI.ConfigurationPanelController.ShowInterfaceConfigurationPanel();
			}
			else
			{
				Deps.UI.ConfigurationPanelController.HideInterfaceConfigurationPanel();
			}
		}

		public void AutomatedContractsManagerToggled()
		{
			if (automatedContractsManagerToggle.IsOn)
			{
				Deps.UI.ConfigurationPanelController.ShowAutomatedContractsManagerPanel();
			}
			else
			{
				Deps.UI.ConfigurationPanelController.HideAutomatedContractsManagerPanel();
			}
		}

		/// <summary>
		/// When the HUD closes all panels, the BuildMenu and the configuration panels might be activated.
		/// </summary>
		/// <returns> Returns true if the build menu or a configuration panel was closed.</returns>
		public bool CloseAll()
		{
			// The result is true if build mode or either configuration panel was closed. Each
			// close calls the matching toggle's OnPointerClick with null, so the toggle's own
			// click path does the closing.
			bool buildMenuClosed = false;
			if (Deps.GameController.CurrentGameMode is GameController.GameMode.Building or GameController.GameMode.Buying)
			{
				buildModeToggle.OnPointerClick(null);
				buildMenuClosed = true;
			}
			if (Deps.UI.ConfigurationPanelController.IsConfigurationPanelShown(typeof(InterfaceConfigurationPanelView)))
			{
				interfaceConfigurationToggle.OnPointerClick(null);
				buildMenuClosed = true;
			}
			if (Deps.UI.ConfigurationPanelController.IsConfigurationPanelShown(typeof(AutomatedContractsManagerPanelView)))
			{
				automatedContractsManagerToggle.OnPointerClick(null);
				buildMenuClosed = true;
			}
			return buildMenuClosed;
		}
	}
}
