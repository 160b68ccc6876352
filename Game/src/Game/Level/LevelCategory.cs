/*
 * Lists level categories, which GetLevelDefinitions takes as an optional filter.
 */
namespace Game.Level
{
    public enum LevelCategory
    {
        PlayNow,
        Waves,
        Endless,
        Timetable,
        Tutorial,
        Test
    }
}
