/*
 * Three balance levels whose implicit values 0, 1 and 2 follow declaration order.
 */
namespace Game
{
    public enum Balance
    {
        BALANCED,
        IMBALANCED,
        CRITICALLY_IMBALANCED
    }
}
