/*
 * Places a station's sign on the board at the station's grid point. Once the board object exists,
 * it links sign and station to each other and shows the localized name.
 */
using System.Linq;
using Game.Board;
using Game.Building.StationSign;
using Game.Context;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Railroad
{
    public class StationSignPlaceable : ModelObjectPlaceable<Station>
    {
        public override Vector3 PlacingPosition => GameBoard.ScalePoint((Vector2) modelObject.GridPoint, 0.5f);
        private StationSign StationSign => (StationSign) BoardPlaceable;

        public StationSignPlaceable(Station modelObject) : base(modelObject, "Assets/Prefabs/Station Sign Prefab.prefab")
        {
        }

        /// <summary>
        /// PlacingPosition casts GridPoint to Vector2, so placing must wait until the station has a
        /// grid point.
        /// </summary>
        public bool CanPlace() => modelObject.GridPoint != null;

        protected override void Interlink()
        {
            StationSign.Station = modelObject;
            modelObject.StationSign = StationSign;
            StationSign.SetName(modelObject.LocalizedName);
            // The sign is enabled only while at least one of the station's tracks is active.
            StationSign.SignEnabled = modelObject.Tracks.Values.Any(t => t.Active);
            StationSign.gameObject.isStatic = true;
            StationSign.ClearHighlight();
            // Only editor mode keeps the StationBulldozer component on the sign.
            if (Ctx.Deps.CurrentMode != GameMode.Editor) Object.Destroy(StationSign.GetComponent<StationBulldozer>());
        }
    }
}
