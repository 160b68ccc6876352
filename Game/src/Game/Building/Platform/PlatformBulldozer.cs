/*
 * Bulldozes platforms, but only in the editor, and frees the connected track's sink before the
 * shared sensor removal runs.
 */
using Game.Board;
using Game.Building.Sensor;
using UnityEngine;

namespace Game.Building.Platform
{
    public class PlatformBulldozer : SensorBulldozer<BoardPlatform, PlatformItem>
    {
        protected override Vector2 GridPoint => GetOwnPoint().GridPoint;

        public override void Reevaluate()
        {
            base.Reevaluate();
            // Outside the editor, bulldozing is always refused after the base evaluation.
            if (!InEditor)
                canBulldoze = false;
        }

        protected override void PerformBulldozing()
        {
            var platform = (Railroad.Platform) GetOwnBoardObject().TrackAccessory;
            // The connection is cast to a track with as, so a connection that is not a track is
            // passed as null.
            Context.Ctx.Deps.GameBoard.RemoveSinkIfFound(platform.Connection as Railroad.Track);
            base.PerformBulldozing();
        }
    }
}
