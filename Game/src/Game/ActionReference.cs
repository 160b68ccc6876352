/*
 * Lists action identifiers with explicit integer values; SectionBulldoze (5) is declared out of
 * numeric order.
 */
namespace Game
{
    public enum ActionReference
    {
        Nothing = 0,
        Bulldoze = 1,
        SectionBulldoze = 5,
        ActionWheel = 2,
        ActivateBulldozing = 3,
        CloseConstruction = 4
    }
}
