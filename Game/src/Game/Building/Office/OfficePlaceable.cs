/*
 * The base for placed offices: it places the building at the office's grid point, links the model
 * to its board object and opens configuration on left click. It also gives the board a connector
 * end at the assigned station while the office is hovered or the game is in building mode.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Office
{
    public abstract class OfficePlaceable<TOffice>: BuildablePlaceable<TOffice>, IOfficePlaceable where TOffice: Office
    {
        /// <summary>
        /// The 0.5 scaling matches the connector ends, so the line starts at the building's
        /// position.
        /// </summary>
        public override Vector3 PlacingPosition => GameBoard.ScalePoint(modelObject.GridPoint, 0.5f);
        public override bool HasConfiguration => true;

        public Office UntypedOffice => modelObject;
        public TOffice Office => modelObject;
        public abstract bool IsConfigurationValid { get; }
        
        public Vector3? ConnectorTo
        {
            get
            {
                // The connector is shown only while the office is hovered or the game is in
                // building mode.
                if (!IsHovered && Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Building)
                    return null;
                // An unassigned office, or a station with no grid point, has no connector.
                if (UntypedOffice.Station?.GridPoint == null)
                    return null;
                return GameBoard.ScalePoint(UntypedOffice.Station.GridPoint.Value, 0.5f);
            }
        }
        public List<IPlaceable> NestedPlaceables { get; } = new();

        protected OfficePlaceable(string uuid, TOffice modelObject, string address): base(uuid, modelObject, address) { }

        protected override void Interlink()
        {
            base.Interlink();
            // This link lets Office.SetAssignedStation refresh the highlight and lets the focus
            // view read the building's board position.
            modelObject.BoardObject = (IBoardObject) BoardPlaceable;
        }

        public override void BoardObjectLeftClicked()
        {
            base.BoardObjectLeftClicked();
            // The base click handling runs first, then the office-specific configuration view
            // opens.
            ConfigureAction();
        }
    }
}
