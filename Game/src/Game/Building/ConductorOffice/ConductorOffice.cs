/*
 * Models a conductor office tied to a station and decides whether that station can offer it
 * contracts. It also provides the serializable form used to save the office and rebuild it on
 * load.
 */
using System;
using Game.Board.Build;
using Game.Building.Office;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using UnityEngine;
using TrainType = Game.Contract.TrainType;

namespace Game.Building.ConductorOffice
{
    public class ConductorOffice : ContractOffice
    {
        public override bool ContractPossibleByStation 
        { 
            get 
            {
                // If Station is null, the lifted comparison is false, so a station with no
                // commuter weight, or no station at all, falls through.
                if (Station?.Weights[Contract.TrainType.COMMUTER] > 0)
                    return true;
                
                // Intercity weight is only considered once IntercityContracts has been researched;
                // before that, a station with only IC weight gets no contracts.
                if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.IntercityContracts))
                {
                    if (Station?.Weights[Contract.TrainType.IC] > 0)
                        return true;
                }

                return false;
            }
        }

        public ConductorOffice(Vector2 gridPoint, Station station = null) : base(gridPoint, station)
        {
        }

        [Serializable]
        public new class SavedConductorOffice : Office.Office.SavedOffice
        {
            private SavedConductorOffice()
            {
            }

            public SavedConductorOffice(ConductorOffice conductorOffice) : base(conductorOffice)
            {
                
            }

            public ConductorOffice Load()
            {
                // A missing station reference gives null, so the office is rebuilt at its saved
                // grid point with no station assigned.
                var stationId = stationReference?.Load();
                return new ConductorOffice(gridPoint, stationId);
            }
        }
    }
}
