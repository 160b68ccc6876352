// The game's input actions wrapper, in the form the Input System's code generator gives for an .inputactions asset:
// the maps and actions the game names, created in the constructor. Bindings stay empty (no devices here; overrides load from the player's settings).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

namespace InputControl
{
    public class InputActions : IInputActionCollection2, IDisposable
    {
        public InputActionAsset asset { get; }

        public InputActions()
        {
            asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = "InputActions";

            m_GameControls = asset.AddActionMap("GameControls");
            m_GameControls_PrimaryAction = m_GameControls.AddAction("PrimaryAction", InputActionType.Button);
            m_GameControls_SecondaryAction = m_GameControls.AddAction("SecondaryAction", InputActionType.Button);
            m_GameControls_Configure = m_GameControls.AddAction("Configure", InputActionType.Button);
            m_GameControls_ConfigureAlternative = m_GameControls.AddAction("ConfigureAlternative", InputActionType.Button);
            m_GameControls_PrecisionTool = m_GameControls.AddAction("PrecisionTool", InputActionType.Button);
            m_GameControls_CyclePaths = m_GameControls.AddAction("CyclePaths", InputActionType.Button);
            m_GameControls_ChangeAdvance = m_GameControls.AddAction("ChangeAdvance", InputActionType.Button);
            m_GameControls_ContractsPanel = m_GameControls.AddAction("ContractsPanel", InputActionType.Button);
            m_GameControls_EditContract = m_GameControls.AddAction("EditContract", InputActionType.Button);
            m_GameControls_SystemUpgrades = m_GameControls.AddAction("SystemUpgrades", InputActionType.Button);
            m_GameControls_InstallSystemUpgrade = m_GameControls.AddAction("InstallSystemUpgrade", InputActionType.Button);
            m_GameControls_PlayUpgradeTutorial = m_GameControls.AddAction("PlayUpgradeTutorial", InputActionType.Button);
            m_GameControls_BuildButtonShortcuts = m_GameControls.AddAction("BuildButtonShortcuts", InputActionType.Button);
            m_GameControls_GeneralBottomBarSelectFirstUpcomingTrain = m_GameControls.AddAction("GeneralBottomBarSelectFirstUpcomingTrain", InputActionType.Button);
            m_GameControls_TrainBottomBarShowContract = m_GameControls.AddAction("TrainBottomBarShowContract", InputActionType.Button);
            m_GameControls_TrainBottomBarShunting = m_GameControls.AddAction("TrainBottomBarShunting", InputActionType.Button);
            m_GameControls_SecondaryInteractionPosition = m_GameControls.AddAction("SecondaryInteractionPosition", InputActionType.Value);
            m_GameControls_SecondaryTouchContact = m_GameControls.AddAction("SecondaryTouchContact", InputActionType.Button);

            m_Modifiers = asset.AddActionMap("Modifiers");
            m_Modifiers_ActionModifier = m_Modifiers.AddAction("ActionModifier", InputActionType.Button);
            m_Modifiers_PerpetualCircuitModifier = m_Modifiers.AddAction("PerpetualCircuitModifier", InputActionType.Button);

            m_ConstructionControls = asset.AddActionMap("ConstructionControls");
            m_ConstructionControls_Build = m_ConstructionControls.AddAction("Build", InputActionType.Button);
            m_ConstructionControls_BuildingBottomBarBulldozeTool = m_ConstructionControls.AddAction("BuildingBottomBarBulldozeTool", InputActionType.Button);
            m_ConstructionControls_ConstructionActionWheelToggle = m_ConstructionControls.AddAction("ConstructionActionWheelToggle", InputActionType.Button);
            m_ConstructionControls_ConstructionBulldoze = m_ConstructionControls.AddAction("ConstructionBulldoze", InputActionType.Button);
            m_ConstructionControls_ConstructionBulldozeSection = m_ConstructionControls.AddAction("ConstructionBulldozeSection", InputActionType.Button);
            m_ConstructionControls_ConstructionRotate = m_ConstructionControls.AddAction("ConstructionRotate", InputActionType.Button);
            m_ConstructionControls_ConstructionUpgradeSpeed = m_ConstructionControls.AddAction("ConstructionUpgradeSpeed", InputActionType.Button);
            m_ConstructionControls_ConstructionDowngradeSpeed = m_ConstructionControls.AddAction("ConstructionDowngradeSpeed", InputActionType.Button);

            m_TimeControls = asset.AddActionMap("TimeControls");
            m_TimeControls_TimeZeroToggle = m_TimeControls.AddAction("TimeZeroToggle", InputActionType.Button);
            m_TimeControls_TimeNormal = m_TimeControls.AddAction("TimeNormal", InputActionType.Button);
            m_TimeControls_Time5 = m_TimeControls.AddAction("Time5", InputActionType.Button);
            m_TimeControls_Time15 = m_TimeControls.AddAction("Time15", InputActionType.Button);
            m_TimeControls_Time25 = m_TimeControls.AddAction("Time25", InputActionType.Button);
            m_TimeControls_CycleTimeSpeedForwards = m_TimeControls.AddAction("CycleTimeSpeedForwards", InputActionType.Button);
            m_TimeControls_CycleTimeSpeedBackwards = m_TimeControls.AddAction("CycleTimeSpeedBackwards", InputActionType.Button);

            m_CameraControls = asset.AddActionMap("CameraControls");
            m_CameraControls_CameraMove = m_CameraControls.AddAction("CameraMove", InputActionType.Value);
            m_CameraControls_CameraZoom = m_CameraControls.AddAction("CameraZoom", InputActionType.Value);

            m_UiControls = asset.AddActionMap("UiControls");
            m_UiControls_ClosePanel = m_UiControls.AddAction("ClosePanel", InputActionType.Button);
            m_UiControls_ResetUIScale = m_UiControls.AddAction("ResetUIScale", InputActionType.Button);
            m_UiControls_OpenSteamPage = m_UiControls.AddAction("OpenSteamPage", InputActionType.Button);
            m_UiControls_SwitchLanguage = m_UiControls.AddAction("SwitchLanguage", InputActionType.Button);
            m_UiControls_ToggleBindingsShown = m_UiControls.AddAction("ToggleBindingsShown", InputActionType.Button);
            m_UiControls_HideUi = m_UiControls.AddAction("HideUi", InputActionType.Button);
            m_UiControls_HideBottomUi = m_UiControls.AddAction("HideBottomUi", InputActionType.Button);
            m_UiControls_NextTab = m_UiControls.AddAction("NextTab", InputActionType.Button);
            m_UiControls_PreviousTab = m_UiControls.AddAction("PreviousTab", InputActionType.Button);
            m_UiControls_ShowDebugPanel = m_UiControls.AddAction("ShowDebugPanel", InputActionType.Button);
            m_UiControls_Skip = m_UiControls.AddAction("Skip", InputActionType.Button);

            m_UIEvents = asset.AddActionMap("UIEvents");
            m_UIEvents_Navigate = m_UIEvents.AddAction("Navigate", InputActionType.Value);
            m_UIEvents_Submit = m_UIEvents.AddAction("Submit", InputActionType.Button);
            m_UIEvents_Cancel = m_UIEvents.AddAction("Cancel", InputActionType.Button);
            m_UIEvents_Click = m_UIEvents.AddAction("Click", InputActionType.Button);
            m_UIEvents_RightClick = m_UIEvents.AddAction("RightClick", InputActionType.Button);
            m_UIEvents_Point = m_UIEvents.AddAction("Point", InputActionType.Value);
            m_UIEvents_CurrentInteractionPosition = m_UIEvents.AddAction("CurrentInteractionPosition", InputActionType.Value);

            m_ScreenshotControls = asset.AddActionMap("ScreenshotControls");
            m_ScreenshotControls_TakeScreenshot = m_ScreenshotControls.AddAction("TakeScreenshot", InputActionType.Button);
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(asset);
        }

        public InputBinding? bindingMask
        {
            get => asset.bindingMask;
            set => asset.bindingMask = value;
        }

        public ReadOnlyArray<InputDevice>? devices
        {
            get => asset.devices;
            set => asset.devices = value;
        }

        public ReadOnlyArray<InputControlScheme> controlSchemes => asset.controlSchemes;

        public bool Contains(InputAction action)
        {
            return asset.Contains(action);
        }

        public IEnumerator<InputAction> GetEnumerator()
        {
            return asset.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Enable()
        {
            asset.Enable();
        }

        public void Disable()
        {
            asset.Disable();
        }

        public IEnumerable<InputBinding> bindings => asset.bindings;

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            return asset.FindAction(actionNameOrId, throwIfNotFound);
        }

        public int FindBinding(InputBinding bindingMask, out InputAction action)
        {
            return asset.FindBinding(bindingMask, out action);
        }

        // GameControls
        private readonly InputActionMap m_GameControls;
        private readonly InputAction m_GameControls_PrimaryAction;
        private readonly InputAction m_GameControls_SecondaryAction;
        private readonly InputAction m_GameControls_Configure;
        private readonly InputAction m_GameControls_ConfigureAlternative;
        private readonly InputAction m_GameControls_PrecisionTool;
        private readonly InputAction m_GameControls_CyclePaths;
        private readonly InputAction m_GameControls_ChangeAdvance;
        private readonly InputAction m_GameControls_ContractsPanel;
        private readonly InputAction m_GameControls_EditContract;
        private readonly InputAction m_GameControls_SystemUpgrades;
        private readonly InputAction m_GameControls_InstallSystemUpgrade;
        private readonly InputAction m_GameControls_PlayUpgradeTutorial;
        private readonly InputAction m_GameControls_BuildButtonShortcuts;
        private readonly InputAction m_GameControls_GeneralBottomBarSelectFirstUpcomingTrain;
        private readonly InputAction m_GameControls_TrainBottomBarShowContract;
        private readonly InputAction m_GameControls_TrainBottomBarShunting;
        private readonly InputAction m_GameControls_SecondaryInteractionPosition;
        private readonly InputAction m_GameControls_SecondaryTouchContact;

        public struct GameControlsActions
        {
            private InputActions m_Wrapper;

            public GameControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @PrimaryAction => m_Wrapper.m_GameControls_PrimaryAction;
            public InputAction @SecondaryAction => m_Wrapper.m_GameControls_SecondaryAction;
            public InputAction @Configure => m_Wrapper.m_GameControls_Configure;
            public InputAction @ConfigureAlternative => m_Wrapper.m_GameControls_ConfigureAlternative;
            public InputAction @PrecisionTool => m_Wrapper.m_GameControls_PrecisionTool;
            public InputAction @CyclePaths => m_Wrapper.m_GameControls_CyclePaths;
            public InputAction @ChangeAdvance => m_Wrapper.m_GameControls_ChangeAdvance;
            public InputAction @ContractsPanel => m_Wrapper.m_GameControls_ContractsPanel;
            public InputAction @EditContract => m_Wrapper.m_GameControls_EditContract;
            public InputAction @SystemUpgrades => m_Wrapper.m_GameControls_SystemUpgrades;
            public InputAction @InstallSystemUpgrade => m_Wrapper.m_GameControls_InstallSystemUpgrade;
            public InputAction @PlayUpgradeTutorial => m_Wrapper.m_GameControls_PlayUpgradeTutorial;
            public InputAction @BuildButtonShortcuts => m_Wrapper.m_GameControls_BuildButtonShortcuts;
            public InputAction @GeneralBottomBarSelectFirstUpcomingTrain => m_Wrapper.m_GameControls_GeneralBottomBarSelectFirstUpcomingTrain;
            public InputAction @TrainBottomBarShowContract => m_Wrapper.m_GameControls_TrainBottomBarShowContract;
            public InputAction @TrainBottomBarShunting => m_Wrapper.m_GameControls_TrainBottomBarShunting;
            public InputAction @SecondaryInteractionPosition => m_Wrapper.m_GameControls_SecondaryInteractionPosition;
            public InputAction @SecondaryTouchContact => m_Wrapper.m_GameControls_SecondaryTouchContact;

            public InputActionMap Get()
            {
                return m_Wrapper.m_GameControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(GameControlsActions set)
            {
                return set.Get();
            }
        }

        public GameControlsActions @GameControls => new GameControlsActions(this);

        // Modifiers
        private readonly InputActionMap m_Modifiers;
        private readonly InputAction m_Modifiers_ActionModifier;
        private readonly InputAction m_Modifiers_PerpetualCircuitModifier;

        public struct ModifiersActions
        {
            private InputActions m_Wrapper;

            public ModifiersActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @ActionModifier => m_Wrapper.m_Modifiers_ActionModifier;
            public InputAction @PerpetualCircuitModifier => m_Wrapper.m_Modifiers_PerpetualCircuitModifier;

            public InputActionMap Get()
            {
                return m_Wrapper.m_Modifiers;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(ModifiersActions set)
            {
                return set.Get();
            }
        }

        public ModifiersActions @Modifiers => new ModifiersActions(this);

        // ConstructionControls
        private readonly InputActionMap m_ConstructionControls;
        private readonly InputAction m_ConstructionControls_Build;
        private readonly InputAction m_ConstructionControls_BuildingBottomBarBulldozeTool;
        private readonly InputAction m_ConstructionControls_ConstructionActionWheelToggle;
        private readonly InputAction m_ConstructionControls_ConstructionBulldoze;
        private readonly InputAction m_ConstructionControls_ConstructionBulldozeSection;
        private readonly InputAction m_ConstructionControls_ConstructionRotate;
        private readonly InputAction m_ConstructionControls_ConstructionUpgradeSpeed;
        private readonly InputAction m_ConstructionControls_ConstructionDowngradeSpeed;

        public struct ConstructionControlsActions
        {
            private InputActions m_Wrapper;

            public ConstructionControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @Build => m_Wrapper.m_ConstructionControls_Build;
            public InputAction @BuildingBottomBarBulldozeTool => m_Wrapper.m_ConstructionControls_BuildingBottomBarBulldozeTool;
            public InputAction @ConstructionActionWheelToggle => m_Wrapper.m_ConstructionControls_ConstructionActionWheelToggle;
            public InputAction @ConstructionBulldoze => m_Wrapper.m_ConstructionControls_ConstructionBulldoze;
            public InputAction @ConstructionBulldozeSection => m_Wrapper.m_ConstructionControls_ConstructionBulldozeSection;
            public InputAction @ConstructionRotate => m_Wrapper.m_ConstructionControls_ConstructionRotate;
            public InputAction @ConstructionUpgradeSpeed => m_Wrapper.m_ConstructionControls_ConstructionUpgradeSpeed;
            public InputAction @ConstructionDowngradeSpeed => m_Wrapper.m_ConstructionControls_ConstructionDowngradeSpeed;

            public InputActionMap Get()
            {
                return m_Wrapper.m_ConstructionControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(ConstructionControlsActions set)
            {
                return set.Get();
            }
        }

        public ConstructionControlsActions @ConstructionControls => new ConstructionControlsActions(this);

        // TimeControls
        private readonly InputActionMap m_TimeControls;
        private readonly InputAction m_TimeControls_TimeZeroToggle;
        private readonly InputAction m_TimeControls_TimeNormal;
        private readonly InputAction m_TimeControls_Time5;
        private readonly InputAction m_TimeControls_Time15;
        private readonly InputAction m_TimeControls_Time25;
        private readonly InputAction m_TimeControls_CycleTimeSpeedForwards;
        private readonly InputAction m_TimeControls_CycleTimeSpeedBackwards;

        public struct TimeControlsActions
        {
            private InputActions m_Wrapper;

            public TimeControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @TimeZeroToggle => m_Wrapper.m_TimeControls_TimeZeroToggle;
            public InputAction @TimeNormal => m_Wrapper.m_TimeControls_TimeNormal;
            public InputAction @Time5 => m_Wrapper.m_TimeControls_Time5;
            public InputAction @Time15 => m_Wrapper.m_TimeControls_Time15;
            public InputAction @Time25 => m_Wrapper.m_TimeControls_Time25;
            public InputAction @CycleTimeSpeedForwards => m_Wrapper.m_TimeControls_CycleTimeSpeedForwards;
            public InputAction @CycleTimeSpeedBackwards => m_Wrapper.m_TimeControls_CycleTimeSpeedBackwards;

            public InputActionMap Get()
            {
                return m_Wrapper.m_TimeControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(TimeControlsActions set)
            {
                return set.Get();
            }
        }

        public TimeControlsActions @TimeControls => new TimeControlsActions(this);

        // CameraControls
        private readonly InputActionMap m_CameraControls;
        private readonly InputAction m_CameraControls_CameraMove;
        private readonly InputAction m_CameraControls_CameraZoom;

        public struct CameraControlsActions
        {
            private InputActions m_Wrapper;

            public CameraControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @CameraMove => m_Wrapper.m_CameraControls_CameraMove;
            public InputAction @CameraZoom => m_Wrapper.m_CameraControls_CameraZoom;

            public InputActionMap Get()
            {
                return m_Wrapper.m_CameraControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(CameraControlsActions set)
            {
                return set.Get();
            }
        }

        public CameraControlsActions @CameraControls => new CameraControlsActions(this);

        // UiControls
        private readonly InputActionMap m_UiControls;
        private readonly InputAction m_UiControls_ClosePanel;
        private readonly InputAction m_UiControls_ResetUIScale;
        private readonly InputAction m_UiControls_OpenSteamPage;
        private readonly InputAction m_UiControls_SwitchLanguage;
        private readonly InputAction m_UiControls_ToggleBindingsShown;
        private readonly InputAction m_UiControls_HideUi;
        private readonly InputAction m_UiControls_HideBottomUi;
        private readonly InputAction m_UiControls_NextTab;
        private readonly InputAction m_UiControls_PreviousTab;
        private readonly InputAction m_UiControls_ShowDebugPanel;
        private readonly InputAction m_UiControls_Skip;

        public struct UiControlsActions
        {
            private InputActions m_Wrapper;

            public UiControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @ClosePanel => m_Wrapper.m_UiControls_ClosePanel;
            public InputAction @ResetUIScale => m_Wrapper.m_UiControls_ResetUIScale;
            public InputAction @OpenSteamPage => m_Wrapper.m_UiControls_OpenSteamPage;
            public InputAction @SwitchLanguage => m_Wrapper.m_UiControls_SwitchLanguage;
            public InputAction @ToggleBindingsShown => m_Wrapper.m_UiControls_ToggleBindingsShown;
            public InputAction @HideUi => m_Wrapper.m_UiControls_HideUi;
            public InputAction @HideBottomUi => m_Wrapper.m_UiControls_HideBottomUi;
            public InputAction @NextTab => m_Wrapper.m_UiControls_NextTab;
            public InputAction @PreviousTab => m_Wrapper.m_UiControls_PreviousTab;
            public InputAction @ShowDebugPanel => m_Wrapper.m_UiControls_ShowDebugPanel;
            public InputAction @Skip => m_Wrapper.m_UiControls_Skip;

            public InputActionMap Get()
            {
                return m_Wrapper.m_UiControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(UiControlsActions set)
            {
                return set.Get();
            }
        }

        public UiControlsActions @UiControls => new UiControlsActions(this);

        // UIEvents
        private readonly InputActionMap m_UIEvents;
        private readonly InputAction m_UIEvents_Navigate;
        private readonly InputAction m_UIEvents_Submit;
        private readonly InputAction m_UIEvents_Cancel;
        private readonly InputAction m_UIEvents_Click;
        private readonly InputAction m_UIEvents_RightClick;
        private readonly InputAction m_UIEvents_Point;
        private readonly InputAction m_UIEvents_CurrentInteractionPosition;

        public struct UIEventsActions
        {
            private InputActions m_Wrapper;

            public UIEventsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @Navigate => m_Wrapper.m_UIEvents_Navigate;
            public InputAction @Submit => m_Wrapper.m_UIEvents_Submit;
            public InputAction @Cancel => m_Wrapper.m_UIEvents_Cancel;
            public InputAction @Click => m_Wrapper.m_UIEvents_Click;
            public InputAction @RightClick => m_Wrapper.m_UIEvents_RightClick;
            public InputAction @Point => m_Wrapper.m_UIEvents_Point;
            public InputAction @CurrentInteractionPosition => m_Wrapper.m_UIEvents_CurrentInteractionPosition;

            public InputActionMap Get()
            {
                return m_Wrapper.m_UIEvents;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(UIEventsActions set)
            {
                return set.Get();
            }
        }

        public UIEventsActions @UIEvents => new UIEventsActions(this);

        // ScreenshotControls
        private readonly InputActionMap m_ScreenshotControls;
        private readonly InputAction m_ScreenshotControls_TakeScreenshot;

        public struct ScreenshotControlsActions
        {
            private InputActions m_Wrapper;

            public ScreenshotControlsActions(InputActions wrapper)
            {
                m_Wrapper = wrapper;
            }

            public InputAction @TakeScreenshot => m_Wrapper.m_ScreenshotControls_TakeScreenshot;

            public InputActionMap Get()
            {
                return m_Wrapper.m_ScreenshotControls;
            }

            public void Enable()
            {
                Get().Enable();
            }

            public void Disable()
            {
                Get().Disable();
            }

            public bool enabled => Get().enabled;

            public static implicit operator InputActionMap(ScreenshotControlsActions set)
            {
                return set.Get();
            }
        }

        public ScreenshotControlsActions @ScreenshotControls => new ScreenshotControlsActions(this);
    }
}
