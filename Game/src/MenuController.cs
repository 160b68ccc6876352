/*
 * Controls which full-screen UI layer sits over the in-game HUD: the main menu, the system
 * upgrades panel, the contracts panel or the message log. It keeps the shown-state flags, the
 * input action maps and the blur overlay in step with that layer. Each of the three animated
 * panels has a fade-in and a fade-out DOTween sequence, built lazily by EnsureSequences and reused
 * through Restart. Before restarting one half of a pair, Show and Hide complete both halves, so a
 * fade never starts from a half-finished state. After a global tween kill, OnTweensKilled rebuilds
 * the sequences and replays the fade that matches the current flags. Start waits for the scene to
 * bootstrap, then forces any panel left open in the scene through its normal hide path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Hud;
using Game.Hud.Contracts;
using Game.Hud.MainMenu;
using Game.Hud.Menu;
using Game.Hud.SystemUpgrades;
using static Game.ResearchController;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Relies on Deps and Ctx from AbstractController to reach the event manager, input actions,
/// overlays and the other controllers.
/// </summary>
public class MenuController : AbstractController
{
    [SerializeField] private GameMenu gameMenu;

    /// <summary>
    /// Starts true and is cleared by the first successful HideMainMenu; nothing here sets it back.
    /// </summary>
    public bool MenuOpenForFirstTime { get; private set; } = true;
    /// <summary>
    /// Starts true, so the game opens with the main menu counted as shown. While it is true,
    /// ShowMainMenu without force returns early.
    /// </summary>
    public bool MainMenuShown { get; private set; } = true;
    [SerializeField, Header("Ui Elements")] [Obsolete("Gradually replaced by new UI")]
    private Canvas ingameUICanvas;
    /// <summary>
    /// Two HUD canvas/group pairs, whose names differ only in letter case, are driven side by side
    /// by every sequence. In the upgrades and contracts fades, only the upper-case one stays
    /// visible and interactive.
    /// </summary>
    [SerializeField] private Canvas inGameUICanvas;

    [SerializeField] [Obsolete("Gradually replaced by new UI")]
    private CanvasGroup ingameUIGroup;
    [SerializeField] private CanvasGroup inGameUIGroup; 
    
    [SerializeField] private Canvas mainMenuCanvas;
    [SerializeField] private CanvasGroup mainMenuGroup;
    [SerializeField] private MessageLogPanel messageLogMenu;
    [SerializeField] private SystemUpgradesMenu systemUpgradesMenu;
    [SerializeField] private Canvas systemUpgradesMenuCanvas;
    [SerializeField] private CanvasGroup systemUpgradesMenuGroup;
    [SerializeField] private ContractsMenu contractsMenu;
    [SerializeField] private Canvas contractsMenuCanvas;
    [SerializeField] private CanvasGroup contractsMenuGroup;

    [SerializeField] private Canvas miscCanvas;
    [SerializeField, Space] private GameObject playModeBottomPanels;
    [SerializeField] private GameObject editModeBottomPanels;

    public GameMenu GameMenu => gameMenu;
    public SystemUpgradesMenu SystemUpgradesMenu => systemUpgradesMenu;

    public bool SystemUpgradesShown { get; private set; } = false;
    public bool MessageLogShown { get; private set; } = false;
    public bool ContractsShown { get; private set; } = false;

    /// <summary>
    /// The message log is not part of this check, so camera controls stay on while only the log is
    /// open.
    /// </summary>
    public bool DisableCameraControls => MainMenuShown ||
                                         SystemUpgradesShown ||
                                         ContractsShown;

    /// <summary>
    /// Each sequence field is nulled by its own OnKill callback, which is how EnsureSequences knows
    /// to rebuild it.
    /// </summary>
    private Sequence mainMenuFadeInSequence;
    private Sequence mainMenuFadeOutSequence;

    private Sequence systemUpgradesMenuFadeInSequence;
    private Sequence systemUpgradesMenuFadeOutSequence;
    
    private Sequence contractsMenuFadeInSequence;
    private Sequence contractsMenuFadeOutSequence;

    /// <summary>
    /// Every fade in a sequence is joined to the first, so each whole transition lasts 0.5 seconds
    /// rather than the sum of its fades.
    /// </summary>
    private const float MenuAnimationTime = 0.5f;
    
    protected override void Awake()
    {
        base.Awake();

        Ctx.ContextChanged(Deps);
        
        FixFullscreenMode();

        Deps.EventManager.TweensKilled += OnTweensKilled;
        Deps.EventManager.GameModeChanged += OnGameModeChanged;

        Deps.EventManager.StartListening(Deps.EventManager.LevelStarted, OnLevelStarted);

        // Called once directly so the bottom panels match the current mode before any
        // GameModeChanged event arrives.
        OnGameModeChanged();
    }

    /// <summary>
    /// Runs after DOTween tweens are killed globally. Their OnKill callbacks have nulled the
    /// fields, so EnsureSequences must run first to rebuild them before anything is played.
    /// </summary>
    private void OnTweensKilled()
    {
        EnsureSequences();

        if (MainMenuShown)
        {
            if (systemUpgradesMenu.gameObject.activeSelf)
            {
                // Complete(true) jumps the outgoing fade to its end and fires its callbacks, so
                // the panel's Hide runs at once instead of fading alongside the menu.
                systemUpgradesMenuFadeOutSequence.Play().Complete(true);
            }

            mainMenuFadeInSequence.Play();
        }
        else if (SystemUpgradesShown)
        {
            if (mainMenuCanvas.enabled)
            {
                mainMenuFadeOutSequence.Play().Complete(true);
            }

            systemUpgradesMenuFadeInSequence.Play();
        }
        else if (ContractsShown)
        {
            if (mainMenuCanvas.enabled)
            {
                mainMenuFadeOutSequence.Play().Complete(true);
            }

            contractsMenuFadeInSequence.Play();
        }
        else
        {
            if (mainMenuCanvas.enabled)
            {
                mainMenuFadeOutSequence.Play();
            }

            if (systemUpgradesMenu.gameObject.activeSelf)
            {
                systemUpgradesMenuFadeOutSequence.Play();
            }
        }
    }


    /// <summary>
    /// Each sequence follows one pattern. A prepended callback snaps alphas and raycast flags to
    /// the starting state, the appended fades run in parallel, and a final callback fixes the end
    /// state. SetAutoKill(false) keeps each sequence alive for Restart. Show and Hide call Restart
    /// without a null check, so this method must have run first; Start does so once the scene is
    /// bootstrapped.
    /// </summary>
    public void EnsureSequences()
    {
        if (mainMenuFadeInSequence == null)
        {
            mainMenuFadeInSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    ingameUIGroup.alpha = 1;
                    ingameUIGroup.blocksRaycasts = false;
                    ingameUIGroup.interactable = false;

                    inGameUIGroup.alpha = 1;
                    inGameUIGroup.blocksRaycasts = false;
                    inGameUIGroup.interactable = false;

                    // The menu group starts at alpha 0 and is already interactive, so it takes
                    // clicks while it fades in.
                    mainMenuGroup.alpha = 0;
                    mainMenuGroup.blocksRaycasts = true;
                    mainMenuGroup.interactable = true;
                    mainMenuCanvas.enabled = true;
                })
                .Append(mainMenuGroup.DOFade(1, MenuAnimationTime))
                .Join(ingameUIGroup.DOFade(0, MenuAnimationTime))
                .Join(inGameUIGroup.DOFade(0, MenuAnimationTime))
                .AppendCallback(() =>
                {
                    // Both HUD canvases are disabled only after the fade, so they stay drawn
                    // underneath while the menu fades in.
                    ingameUICanvas.enabled = false;
                    ingameUIGroup.blocksRaycasts = false;
                    ingameUIGroup.interactable = false;
                    
                    inGameUICanvas.enabled = false;
                    inGameUIGroup.blocksRaycasts = false;
                    inGameUIGroup.interactable = false;
                    
                    mainMenuCanvas.enabled = true;
                    mainMenuGroup.blocksRaycasts = true;
                    mainMenuGroup.interactable = true;
                })
                .SetAutoKill(false)
                .OnKill(() => mainMenuFadeInSequence = null);
        }

        if (mainMenuFadeOutSequence == null)
        {
            mainMenuFadeOutSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // The HUD canvases are re-enabled at alpha 0 and made interactive before their
                    // fade to 1.
                    ingameUIGroup.alpha = 0;
                    ingameUIGroup.blocksRaycasts = true;
                    ingameUIGroup.interactable = true;
                    ingameUICanvas.enabled = true;

                    inGameUIGroup.alpha = 0;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;
                    inGameUICanvas.enabled = true;
                    
                    mainMenuGroup.alpha = 1;
                    mainMenuGroup.blocksRaycasts = false;
                    mainMenuGroup.interactable = false;
                })
                .Append(mainMenuGroup.DOFade(0, MenuAnimationTime))
                .Join(ingameUIGroup.DOFade(1, MenuAnimationTime))
                .Join(inGameUIGroup.DOFade(1, MenuAnimationTime))
                .AppendCallback(() =>
                {
                    // The main menu canvas is disabled only here, so it stays rendered until its
                    // alpha reaches 0.
                    mainMenuCanvas.enabled = false;
                })
                .SetAutoKill(false)
                .OnKill(() => mainMenuFadeOutSequence = null);
        }

        if (systemUpgradesMenuFadeInSequence == null)
        {
            systemUpgradesMenuFadeInSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // Unlike the main menu fade-in, only the lower-case HUD group fades out here.
                    // The upper-case group is held at alpha 1 and kept interactive so it stays
                    // usable beside the panel.
                    ingameUIGroup.alpha = 1;
                    ingameUIGroup.blocksRaycasts = false;
                    ingameUIGroup.interactable = false;

                    inGameUIGroup.alpha = 1;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;

                    systemUpgradesMenuGroup.alpha = 0;
                    systemUpgradesMenuGroup.blocksRaycasts = true;
                    systemUpgradesMenuGroup.interactable = true;
                    // Show is called both when the fade starts and when it ends, so the panel is
                    // still shown if the sequence is completed early.
                    systemUpgradesMenu.Show();
                })
                .Append(systemUpgradesMenuGroup.DOFade(1, MenuAnimationTime))
                .Join(ingameUIGroup.DOFade(0, MenuAnimationTime))
                .Join(inGameUIGroup.DOFade(1, MenuAnimationTime))
                .AppendCallback(() =>
                {
                    ingameUICanvas.enabled = false;
                    ingameUIGroup.blocksRaycasts = false;
                    ingameUIGroup.interactable = false;
                    
                    inGameUICanvas.enabled = true;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;
                    
                    systemUpgradesMenuGroup.blocksRaycasts = true;
                    systemUpgradesMenuGroup.interactable = true;
                    systemUpgradesMenu.Show();
                })
                .SetAutoKill(false)
                .OnKill(() => systemUpgradesMenuFadeInSequence = null);
        }

        if (systemUpgradesMenuFadeOutSequence == null)
        {
            systemUpgradesMenuFadeOutSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    // The lower-case HUD group is reset to alpha 0 and faded back to 1 while the
                    // panel fades out. Hide runs only in the end callback, after the panel is
                    // invisible.
                    ingameUIGroup.alpha = 0;
                    ingameUIGroup.blocksRaycasts = true;
                    ingameUIGroup.interactable = true;
                    ingameUICanvas.enabled = true;

                    inGameUIGroup.alpha = 1;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;
                    inGameUICanvas.enabled = true;
                    
                    systemUpgradesMenuGroup.alpha = 1;
                    systemUpgradesMenuGroup.blocksRaycasts = false;
                    systemUpgradesMenuGroup.interactable = false;
                })
                .Append(systemUpgradesMenuGroup.DOFade(0, MenuAnimationTime))
                .Join(ingameUIGroup.DOFade(1, MenuAnimationTime))
                .Join(inGameUIGroup.DOFade(1, MenuAnimationTime))
                .AppendCallback(() =>
                {
                    systemUpgradesMenu.Hide();
                })
                .SetAutoKill(false)
                .OnKill(() => systemUpgradesMenuFadeOutSequence = null);
        }

        if (contractsMenuFadeInSequence == null)
        {
            // Follows the same layout as the upgrades fade-in, applied to the contracts panel.
            contractsMenuFadeInSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    ingameUIGroup.alpha = 1;
                    ingameUIGroup.blocksRaycasts = false;
                    ingameUIGroup.interactable = false;

                    inGameUIGroup.alpha = 1;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;

                    contractsMenuGroup.alpha = 0;
                    contractsMenuGroup.blocksRaycasts = true;
                    contractsMenuGroup.interactable = true;
                    contractsMenu.Show();
                })
                .Append(contractsMenuGroup.DOFade(1, MenuAnimationTime))
                .Join(ingameUIGroup.DOFade(0, MenuAnimationTime))
                .Join(inGameUIGroup.DOFade(1, MenuAnimationTime))
                .AppendCallback(() =>
                {
                    ingameUICanvas.enabled = false;
                    ingameUIGroup.blocksRaycasts = false;
                    ingameUIGroup.interactable = false;
                    
                    inGameUICanvas.enabled = true;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;
                    
                    contractsMenuGroup.blocksRaycasts = true;
                    contractsMenuGroup.interactable = true;
                    contractsMenu.Show();
                })
                .SetAutoKill(false)
                .OnKill(() => contractsMenuFadeInSequence = null);
        }

        if (contractsMenuFadeOutSequence == null)
        {
            contractsMenuFadeOutSequence = DOTween.Sequence()
                .PrependCallback(() =>
                {
                    ingameUIGroup.alpha = 0;
                    ingameUIGroup.blocksRaycasts = true;
                    ingameUIGroup.interactable = true;
                    ingameUICanvas.enabled = true;

                    inGameUIGroup.alpha = 1;
                    inGameUIGroup.blocksRaycasts = true;
                    inGameUIGroup.interactable = true;
                    inGameUICanvas.enabled = true;
                    
                    contractsMenuGroup.alpha = 1;
                    contractsMenuGroup.blocksRaycasts = false;
                    contractsMenuGroup.interactable = false;

                    // BeforeCloseCallback runs at the very start of the fade-out, while Hide waits
                    // until the panel has fully faded.
                    contractsMenu.BeforeCloseCallback();
                })
                .Append(contractsMenuGroup.DOFade(0, MenuAnimationTime))
                .Join(ingameUIGroup.DOFade(1, MenuAnimationTime))
                .Join(inGameUIGroup.DOFade(1, MenuAnimationTime))
                .AppendCallback(() =>
                {
                    contractsMenu.Hide();
                })
                .SetAutoKill(false)
                .OnKill(() => contractsMenuFadeOutSequence = null);
        }
    }

    /// <summary>
    /// Runs as a coroutine and yields one frame at a time until the scene controller reports
    /// Bootstrapped, so the sequences are not built before the scene is ready.
    /// </summary>
    private IEnumerator Start()
    {
        while (!Deps.SceneController.Bootstrapped)
        {
            yield return null;
        }

        EnsureSequences();
        
        // Ensure that the system upgrade menu is hidden at start and that the game thinks it's hidden
        if (systemUpgradesMenu.gameObject.activeSelf && !SystemUpgradesShown)
        {
            // The flag is set to true first because HideSystemUpgrades returns at once when it is
            // false. Setting it drives the full hide path, including the fade-out and the
            // blur-overlay call.
            SystemUpgradesShown = true;
            HideSystemUpgrades();
        }

        // Ensure that the contract menu is hidden at start and that the game thinks it's hidden
        if (contractsMenuCanvas.enabled && !ContractsShown)
        {
            ContractsShown = true;
            HideContracts();
        }
    }

    /// <summary>
    /// Kill(true) completes each sequence before killing it, so its end callbacks run and leave the
    /// canvases in their final state.
    /// </summary>
    private void OnDestroy()
    {
        mainMenuFadeInSequence?.Kill(true);
        mainMenuFadeOutSequence?.Kill(true);

        systemUpgradesMenuFadeInSequence?.Kill(true);
        systemUpgradesMenuFadeOutSequence?.Kill(true);

        Deps.EventManager.TweensKilled -= OnTweensKilled;
        Deps.EventManager.GameModeChanged -= OnGameModeChanged;
        
        Deps.EventManager.StopListening(Deps.EventManager.LevelStarted, OnLevelStarted);
    }

    private void OnGameModeChanged()
    {
        // In the editor the edit-mode bottom panels replace the play-mode ones.
        if (Ctx.Deps.CurrentMode == GameMode.Editor)
        {
            playModeBottomPanels.SetActiveWithCheck(false);
            editModeBottomPanels.SetActiveWithCheck(true);
            
            return;
        }
        
        playModeBottomPanels.SetActiveWithCheck(true);
        editModeBottomPanels.SetActiveWithCheck(false);
    }

    /// <summary>
    /// Closes the upgrades panel whenever a level starts. This does nothing if the panel is not
    /// shown.
    /// </summary>
    private void OnLevelStarted(object[] arg0)
    {
        HideSystemUpgrades();
    }

    /// <summary>
    /// Passes force as false, so a call while the menu is already open only disables the controls.
    /// </summary>
    public void ShowMainMenu() => ShowMainMenu(false);
    
    public void ShowMainMenu(bool force = false)
    {
        // Runs before the early return, so even a repeated call leaves all three input maps fully
        // disabled. With mainMenu true, no individual actions are kept enabled.
        DisableGameControlsForMenu(true);

        if (MainMenuShown && !force)
        {
            return;
        }

        if (SystemUpgradesShown)
        {
            HideSystemUpgrades();
        }

        if (ContractsShown)
        {
            HideContracts();
        }

        if (MessageLogShown)
        {
            HideMessageLog();
        }

        // The flag is set after the other panels have closed and before the visibility event
        // fires, so listeners read the new state.
        MainMenuShown = true;
        Deps.EventManager.TriggerMainMenuVisibilityChanged(MainMenuShown);

        Deps.IllustrationController?.PauseIllustration();
        Deps.NarrationController?.PausePlaying();
        Deps.SteamController?.PausePlaytimeTracking();

        Deps.OverlayController.ShowBlurOverlay();
        Deps.GameButtons.DeactivateAll();
        // Opening the main menu always resets the game controller to its Routing mode.
        Deps.GameController.CurrentGameMode = Game.GameController.GameMode.Routing;
        Deps.InputController.StopNavigationInGame();
        
        // Completing both halves fires their end callbacks first. For example, a fade-out halfway
        // through at alpha 0.5 jumps to 0 and disables the menu canvas. The fade-in's prepended
        // callback then re-enables the canvas and starts again from alpha 0.
        mainMenuFadeOutSequence?.Complete(true);
        mainMenuFadeInSequence?.Complete(true);
        mainMenuFadeInSequence.Restart();

        GameMenu.ShowCurrentGame();
    }

    public void HideMainMenu()
    {
        // Guarding on the flag keeps a second call from restarting the fade-out or resuming
        // playback twice.
        if (!MainMenuShown) return;

        ReenableGameControlsForMenu();
        MenuOpenForFirstTime = false;
        MainMenuShown = false;
        
        mainMenuFadeOutSequence?.Complete(true);
        mainMenuFadeInSequence?.Complete(true);
        mainMenuFadeOutSequence.Restart();

        Deps.OverlayController.HideBlurOverlay();
        Deps.IllustrationController.ResumeIllustration();
        Deps.NarrationController.ResumePlaying();
        Deps.SteamController?.ResumePlaytimeTracking();
        Deps.EventManager.TriggerMainMenuVisibilityChanged(MainMenuShown);
        // Every close of the main menu marks the game state as possibly out of step with the saved
        // state.
        Deps.GameController.StateMayDifferFromSaved = true;
    }

    public void ShowSystemUpgrades(ResearchItem upgradeToShow = null)
    {
        // The panel is refused while the main menu is open, and in any level whose scoring model
        // is RushHour. When there is no current level, the comparison is false, so the panel can
        // open.
        if (MainMenuShown) return;
        if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Game.Level.ScoringModel.RushHour) return;

        // Passing false keeps the listed upgrade, build and panel-toggle actions enabled while the
        // rest of each map is disabled.
        DisableGameControlsForMenu(false);

        if (ContractsShown)
        {
            HideContracts();
        }

        if (MessageLogShown)
        {
            HideMessageLog();
        }

        // If the system upgrades menu is already shown and we have no event/research to highlight, don't re-show it (which would reset its position etc.)
        if (SystemUpgradesShown && upgradeToShow == null)
        {
            return;
        }

        // The fade and blur run only on a hidden-to-shown change. For example, a call while the
        // panel is open with an upgrade given skips this block and only refocuses the panel.
        if (!SystemUpgradesShown)
        {
            SystemUpgradesShown = true;
            
            Deps.OverlayController.ShowBlurOverlay();
            
            systemUpgradesMenuFadeOutSequence?.Complete(true);
            systemUpgradesMenuFadeInSequence?.Complete(true);
            systemUpgradesMenuFadeInSequence.Restart();
        }

        if (upgradeToShow != null)
        {
            systemUpgradesMenu.FocusOnUpgrade(upgradeToShow);
        }
        else
        {
            systemUpgradesMenu.FocusOnAnyUpgrade();
        }
        // Fires on every call that gets this far, including calls that only refocus an already
        // open panel.
        Deps.EventManager.TriggerGameMenuVisibilityChanged(true);
    }

    public void HideSystemUpgrades()
    {
        // The flag is cleared before the fade-out restarts, so a call during the fade returns here
        // and does not restart it.
        if (!SystemUpgradesShown) return;

        ReenableGameControlsForMenu();
        
        SystemUpgradesShown = false;

        systemUpgradesMenuFadeInSequence?.Complete(true);
        systemUpgradesMenuFadeOutSequence?.Complete(true);
        systemUpgradesMenuFadeOutSequence.Restart();

        Deps.OverlayController.HideBlurOverlay();
        Deps.InputController.StopNavigationInGame();

        Deps.EventManager.TriggerGameMenuVisibilityChanged(false);
    }
    
    public void ShowContracts(Contract contract = null, bool scrollToContract = false)
    {
        if (MainMenuShown) return;
        // The RushHour refusal applies only in Editor mode. In play mode, contracts can open
        // whatever the scoring model is.
        if (Deps.CurrentMode == GameMode.Editor)
        {
           if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Game.Level.ScoringModel.RushHour) return;
        }

        DisableGameControlsForMenu(false);

        if (SystemUpgradesShown)
        {
            HideSystemUpgrades();
        }

        if (MessageLogShown)
        {
            HideMessageLog();
        }

        // If the contract menu is already shown, don't re-show it (which would reset its position etc.)
        if (ContractsShown)
        {
            return;
        }

        if (!ContractsShown)
        {
            ContractsShown = true;
            
            Deps.OverlayController.ShowBlurOverlay();
            
            contractsMenuFadeOutSequence?.Complete(true);
            contractsMenuFadeInSequence?.Complete(true);
            contractsMenuFadeInSequence.Restart();
        }

        // A null contract, or one not in the contract controller's list, is ignored; the panel
        // opens without highlighting anything.
        if (contract != null && Deps.ContractController.Contracts.Contains(contract))
        {
            contractsMenu.ShowContract(contract, scrollToContract);
        }
        Deps.EventManager.TriggerGameMenuVisibilityChanged(true);
    }

    /// <summary>
    /// Opening the log does not close the other panels or show the blur overlay. The flag is set
    /// before the controls are disabled.
    /// </summary>
    public void ShowMessagesLog()
    {
        if (MainMenuShown) return;

        MessageLogShown = true;
        DisableGameControlsForMenu(false);

        messageLogMenu.Show();
    }

    public void HideMessageLog()
    {
        if (!MessageLogShown) return;

        ReenableGameControlsForMenu();
        
        // The log has no fade sequence: Hide is called directly and takes effect without
        // animation.
        messageLogMenu.Hide();

        MessageLogShown = false;
        Deps.OverlayController.HideBlurOverlay();
        Deps.InputController.StopNavigationInGame();
        Deps.EventManager.TriggerGameMenuVisibilityChanged(false);
    }

    public void HideContracts()
    {
        // Mirrors HideSystemUpgrades for the contracts panel, including the early return when it
        // is already hidden.
        if (!ContractsShown) return;

        ReenableGameControlsForMenu();
        
        ContractsShown = false;
        
        contractsMenuFadeInSequence?.Complete(true);
        contractsMenuFadeOutSequence?.Complete(true);
        contractsMenuFadeOutSequence.Restart();
        
        Deps.OverlayController.HideBlurOverlay();
        Deps.InputController.StopNavigationInGame();
        Deps.EventManager.TriggerGameMenuVisibilityChanged(false);
    }

    /// <summary>
    /// Disabling the whole map first and then enabling single actions leaves only those actions
    /// live. With mainMenu true, nothing in the three maps remains enabled.
    /// </summary>
    private void DisableGameControlsForMenu(bool mainMenu)
    {
        Deps.InputActions.GameControls.Disable();
        Deps.InputActions.ConstructionControls.Disable();
        Deps.InputActions.TimeControls.Disable();

        if (!mainMenu)
        {
            Deps.InputActions.GameControls.InstallSystemUpgrade.Enable();
            Deps.InputActions.GameControls.PlayUpgradeTutorial.Enable();
            Deps.InputActions.ConstructionControls.Build.Enable();
            Deps.InputActions.GameControls.SecondaryAction.Enable();
            Deps.InputActions.GameControls.SystemUpgrades.Enable();
            Deps.InputActions.GameControls.ContractsPanel.Enable();
            Deps.InputActions.GameControls.EditContract.Enable();
        }
    }

    /// <summary>
    /// Enables each map as a whole, which also covers the actions enabled one by one for the
    /// smaller panels.
    /// </summary>
    private void ReenableGameControlsForMenu()
    {
        Deps.InputActions.GameControls.Enable();
        Deps.InputActions.ConstructionControls.Enable();
        Deps.InputActions.TimeControls.Enable();
    }

    /// <summary>
    /// Only FullScreenWindow and Windowed are left unchanged. Any other mode triggers a resolution
    /// reset at the current width and height with fullscreen set to true.
    /// </summary>
    private void FixFullscreenMode()
    {
        Debug.Log($"Window mode: {Screen.fullScreenMode}");

        switch (Screen.fullScreenMode)
        {
            case FullScreenMode.FullScreenWindow:
            case FullScreenMode.Windowed:
                break;
            default:
                // Switching resolutions to the same one will fix the modes. Unity bug?
                Screen.SetResolution(Screen.width, Screen.height, true);
                // The coroutine only logs the resulting mode after the delay, so the outcome of
                // the reset shows up in the log.
                StartCoroutine(FullscreenResolutionResetEnumerator());
                break;
        }
    }

    /// <summary>
    /// Waits two seconds of scaled game time, so a time scale of 0 would hold the log message back.
    /// </summary>
    internal static IEnumerator FullscreenResolutionResetEnumerator()
    {
        yield return new WaitForSeconds(2);
        Debug.Log($"Window mode fixed to: {Screen.fullScreenMode}");
    }
}
