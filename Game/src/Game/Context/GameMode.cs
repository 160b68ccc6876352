/*
 * Distinguishes the play mode from the editor mode.
 */
namespace Game.Context
{
    public enum GameMode
    {
        Play,
        Editor
    }
}
