using UIElements;

namespace Game.Hud.InGame.PanelControllers
{
    public interface IMenuButtonsController
    {
        ToggleButton SystemUpgradesButton { get; }
        ToggleButton BuildModeToggle { get; }
        SystemUpgradesButtonSounds SystemUpgradesButtonSounds { get; }

        void BuildModeToggled();
        void SystemUpgradesClicked();

        /// <summary>
        /// Closes all menu controller panels/modes
        /// </summary>
        /// <returns>True if there was an panel/mode to close</returns>
        bool CloseAll();
        /// <summary>
        /// Hotkey listening for build mode and contracts is switched separately, so one can be
        /// muted while the other still reacts.
        /// </summary>
        void UpdateBuildToggleHotkeyState(bool listenToHotkey);
        void UpdateContractsToggleHotkeyState(bool listenToHotkey);
    }
}
