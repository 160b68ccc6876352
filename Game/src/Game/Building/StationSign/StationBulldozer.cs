/*
 * Removes a station sign from the board, but only in the editor: outside it, bulldozing is
 * switched off after the base evaluation. Removal detaches the sign from its station and then
 * clears the board object.
 */
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using Utils;

namespace Game.Building.StationSign {
    public class StationBulldozer : AbstractBulldozer<Board.StationSign, StationSignItem>, IPriorityBulldozer {
        protected override Vector2 GridPoint => GetOwnPoint().GridPoint;

        public override void Reevaluate() {
            base.Reevaluate();
            if (!InEditor) {
                canBulldoze = false;
            }
        }
        
        protected override void PerformBulldozing() {
            Board.StationSign stationSign = GetOwnBoardObject();
            RemoveStationSign(stationSign);
        }

        private void RemoveStationSign(Board.StationSign stationSign) {
            // Nothing is removed when no sign is found at the point.
            if (stationSign == null) {
                return;
            }

            stationSign.Station.StationSign = null;

            stationSign.Clear();
        }
    }
}
