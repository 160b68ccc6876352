/*
 * Bulldozer for board points that takes its grid position from its own point and reports
 * ShallDescend as false.
 */
using UnityEngine;

namespace Game.Building
{
    public abstract class PointBulldozer<TBoardPoint, TBuildingItem> : AbstractBulldozer<TBoardPoint, TBuildingItem>, IPriorityBulldozer
            where TBoardPoint : BoardPoint
            where TBuildingItem : IBuildingItem
    {
        protected override Vector2 GridPoint => GetOwnPoint().GridPoint;

        public override bool ShallDescend { get; } = false;
    }
}
