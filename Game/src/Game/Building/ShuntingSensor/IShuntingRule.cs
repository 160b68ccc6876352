/*
 * A shunting rule that names a target point and whether that point is valid.
 */
using Game.Railroad;

namespace Game.Building.ShuntingSensor
{
    public interface IShuntingRule
    {
        Point TowardsPoint { get; }
        bool IsPointValid { get; }
    }
}
