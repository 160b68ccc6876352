/*
 * Game-mode toggle button that opens or closes the editor contracts menu. Its level is the current
 * level only when that level is a Level_Game.
 */
#region

using Game.Level;

#endregion

namespace Game.Hud.Contracts;

public class EditorContractToggle : AbstractGameModeToggleButton<Level_Game, Level_Puzzle, Level_Puzzle_Hotspot>
{
    // Conditional operator on Unity object
    // ReSharper disable once Unity.NoNullPropagation
    protected override Level_Game TypeSpecificLevel => Deps?.LevelController.CurrentLevel as Level_Game;

    protected override void OnTypeTriggered()
    {
        Deps.MenuController.ToggleEditorContracts();
    }
}
